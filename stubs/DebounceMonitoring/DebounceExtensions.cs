// Stands in for DebounceMonitoring's DebounceHere(): true when the same method of the same object already ran within
// the interval, so the caller returns at once.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DebounceMonitoring
{
    public static class DebounceExtensions
    {
        private static readonly ConditionalWeakTable<object, Dictionary<string, DateTime>> _lastCalls
            = new ConditionalWeakTable<object, Dictionary<string, DateTime>>();

        public static bool DebounceHere(this object instance, int intervalMs = 1000,
            [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            var calls = _lastCalls.GetOrCreateValue(instance);
            string place = filePath + ":" + lineNumber + ":" + memberName;
            var now = DateTime.UtcNow;
            lock (calls)
            {
                if (calls.TryGetValue(place, out var last) && now - last < TimeSpan.FromMilliseconds(intervalMs))
                    return true;
                calls[place] = now;
                return false;
            }
        }
    }
}
