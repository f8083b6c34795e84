/*
 * A scene controller that adds nothing to the SceneController base.
 */
namespace Valrovel.View {
    public class DefaultScene : SceneController {
    }
}
