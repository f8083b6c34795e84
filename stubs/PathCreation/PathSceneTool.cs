// Stand-in for the path creation plug-in's examples (PathCreation.Examples): the base of tools that follow a PathCreator's changes.
using UnityEngine;

namespace PathCreation.Examples
{
    public abstract class PathSceneTool : MonoBehaviour
    {
        public PathCreator pathCreator;

        protected abstract void PathUpdated();

        protected virtual void OnEnable()
        {
            if (pathCreator != null) pathCreator.pathUpdated += PathUpdated;
        }

        protected virtual void OnDisable()
        {
            if (pathCreator != null) pathCreator.pathUpdated -= PathUpdated;
        }
    }
}
