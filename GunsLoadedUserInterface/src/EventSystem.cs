/*
 * Steps through a script of spawn and scroll events in order as the caller passes in a rising
 * position; Reset rewinds it, and each TriggerNextEvent call releases at most one event.
 */
using Microsoft.Xna.Framework;

namespace GunsLoaded.UserInterface
{
    public class EventSystem
    {
        public enum EventType
        {
            None,
            SpawnDragonfly,
            SpawnDragonflyD,
            SpawnDragonflyS,
            SpawnMudraker,
            SpawnBomber,
            SpawnLaser,
            SpawnBackgroundCarrier,
            SpawnBackgroundGunship,
            SpawnCruiserGunship,
            SpawnSaucer,
            SpawnStation,
            EndScroll
        }

        public struct Event
        {
            /// <summary>
            /// All fields are zero, and matching against this is how the end of the list is
            /// detected.
            /// </summary>
            public static  Event None = new Event();

            public EventType type;
            public float triggerPoint;
            public Vector3 spawnPoint;

            public static bool operator==(Event lhs, Event rhs)
            {
                return (lhs.type == rhs.type &&
                    lhs.triggerPoint == rhs.triggerPoint &&
                    lhs.spawnPoint == rhs.spawnPoint);
            }

            public static bool operator!=(Event lhs, Event rhs)
            {
                return !(lhs == rhs);
            }
        }

        public Event[] Events;

        /// <summary>
        /// Running sum of fired events' triggerPoints, so each triggerPoint is an offset from the
        /// previous event.
        /// </summary>
        private float lastTriggerPoint;
        private int currentEvent;

        public void Reset()
        {
            currentEvent = 0;
            lastTriggerPoint = 0f;
        }

        public Event Current
        {
            get
            {
                // Past the last event, so None is returned instead of indexing out of range.
                if (currentEvent == Events.Length)
                    return Event.None;

                return Events[currentEvent];
            }
        }

        public Event TriggerNextEvent(float triggerpoint)
        {
            if (Current == Event.None)
                return Event.None;

            // With offsets 10 then 5, a position of 12 fires the first event (last becomes 10),
            // and 16 gives spot 6, which fires the second.
            float spot = triggerpoint - lastTriggerPoint;

            if (Current.triggerPoint < spot)
            {
                lastTriggerPoint += Current.triggerPoint;
                Event current = Current;
                currentEvent++;
                return current;
            }

            return Event.None;
        }
    }
}
