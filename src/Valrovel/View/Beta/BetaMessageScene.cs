/*
 * An empty SceneController subclass that adds nothing to its base.
 */
using Valrovel.View.Beta;
using UnityEngine;

namespace Valrovel.View.Beta
{
    public class BetaMessageScene : SceneController
    {


    }
}
