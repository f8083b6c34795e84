/*
 * Records which blueprint group a member of personnel is assigned to.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Valrovel
{
    public class Personnel
    {
        public Data.Blueprint.Group assignment;
    }
}
