// Stand-in for the Unity engine (UnityEngine): the animator as a store of parameters and the current state; no animation is played.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public string currentStateName { get; private set; }

        public bool isInitialized => runtimeAnimatorController != null && isActiveAndEnabled;

        // CRC-32 of the name, so the same name always gives the same id.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        private T Get<T>(int id) => parameters.TryGetValue(id, out object v) && v is T t ? t : default;

        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);

        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => parameters[id] = value;
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);

        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => parameters[id] = value;
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);

        // A trigger stays set until reset: there is no state machine here to consume it.
        public void SetTrigger(string name) => parameters[StringToHash(name)] = true;
        public void SetTrigger(int id) => parameters[id] = true;
        public void ResetTrigger(string name) => parameters.Remove(StringToHash(name));
        public void ResetTrigger(int id) => parameters.Remove(id);

        public void Play(string stateName) => currentStateName = stateName;
        public void Play(string stateName, int layer) => currentStateName = stateName;
        public void Play(string stateName, int layer, float normalizedTime) => currentStateName = stateName;

        // Back to the defaults: no parameter set, no state played.
        public void Rebind()
        {
            parameters.Clear();
            currentStateName = null;
        }

        public void Update(float deltaTime) { }
    }
}
