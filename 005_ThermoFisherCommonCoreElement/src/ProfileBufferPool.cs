/*
 * The pool's state is static and shared by every caller, and each access to it holds the Sync
 * lock. Buffers go out through Allocate and come back through Release. Clear empties the pool and
 * resets the count.
 */
using System;
using System.Collections.Generic;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Keeps released profile buffers for reuse. Allocate hands out a released buffer that is long
    /// enough (cleared), or a new one; Allocations counts the buffers newly made.
    /// </summary>
    internal static class ProfileBufferPool
    {
        private static readonly object Sync = new object();
        private static readonly List<ProfileBuffer> Free = new List<ProfileBuffer>();
        private static int _allocations;

        public static int Allocations
        {
            get
            {
                lock (Sync)
                {
                    return _allocations;
                }
            }
        }

        public static ProfileBuffer Allocate(int length)
        {
            lock (Sync)
            {
                // First fit: the first released buffer of at least length is taken, so it may be
                // longer than asked for. Both of its arrays are zeroed over their full length.
                for (int i = 0; i < Free.Count; i++)
                {
                    ProfileBuffer candidate = Free[i];
                    if (candidate.Length >= length)
                    {
                        Free.RemoveAt(i);
                        Array.Clear(candidate.MassArray, 0, candidate.Length);
                        Array.Clear(candidate.IntensityArray, 0, candidate.Length);
                        return candidate;
                    }
                }
                _allocations++;
            }
            // The new buffer is built outside the lock, because only the count needs it.
            return new ProfileBuffer(length);
        }

        public static void Release(ProfileBuffer buffer)
        {
            if (buffer == null)
            {
                return;
            }
            lock (Sync)
            {
                // The Contains check stops a buffer released twice from being listed twice and
                // later handed to two callers.
                if (!Free.Contains(buffer))
                {
                    Free.Add(buffer);
                }
            }
        }

        public static void Clear()
        {
            lock (Sync)
            {
                Free.Clear();
                _allocations = 0;
            }
        }
    }
}
