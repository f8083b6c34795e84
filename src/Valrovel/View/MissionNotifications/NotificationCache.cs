/*
 * Queues missions that are waiting to be announced, in three kinds, and hands them out one at a
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.View.MissionNotifications
{
    public class NotificationCache
    {
        public enum EType { None = 0, Payload = 1, Vehicle = 2, Mission = 3 }

        private readonly Queue<Mission> payloadsReady = new Queue<Mission>();
        private readonly Queue<Mission> vehiclesReady = new Queue<Mission>();
        private readonly Queue<Mission> missionsReady = new Queue<Mission>();

        public void Clear()
        {
            payloadsReady.Clear();
            vehiclesReady.Clear();
            missionsReady.Clear();
        }

        public void AddPayload(Mission mission)
        {
            // Each Add method ignores null missions, so the queues never hold null.
            if (mission == null) return;

            payloadsReady.Enqueue(mission);
        }

        public void AddVehicle(Mission mission)
        {
            if (mission == null) return;

            vehiclesReady.Enqueue(mission);
        }

        public void AddMission(Mission mission)
        {
            if (mission == null) return;

            missionsReady.Enqueue(mission);
        }

        public bool HasNext()
        {
            return payloadsReady.Count > 0 || vehiclesReady.Count > 0 || missionsReady.Count > 0;
        }

        public Mission GetNext(out EType type)
        {
            // Payloads are always served before vehicles, and vehicles before missions. Within
            // each kind, the oldest entry comes first.
            if (payloadsReady.Count > 0) { type = EType.Payload; return payloadsReady.Dequeue(); }
            if (vehiclesReady.Count > 0) { type = EType.Vehicle; return vehiclesReady.Dequeue(); }
            if (missionsReady.Count > 0) { type = EType.Mission; return missionsReady.Dequeue(); }

            // When all queues are empty, this returns null with type None; call HasNext first to
            // tell this apart.
            type = EType.None;
            return null;
        }
    }
}
