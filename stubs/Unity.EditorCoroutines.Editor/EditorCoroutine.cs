// Stand-in for the editor coroutines package (Unity.EditorCoroutines.Editor): a handle to a coroutine run in the editor.
namespace Unity.EditorCoroutines.Editor
{
    public class EditorCoroutine
    {
    }
}
