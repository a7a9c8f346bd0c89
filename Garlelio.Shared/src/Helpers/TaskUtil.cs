/*
 * Polls a condition on a thread-pool task every frequency milliseconds until it turns false
 * (WaitWhile) or true (WaitUntil). The poll races against a delay of timeout milliseconds.
 */
using System;
using System.Threading.Tasks;

namespace Garlelio.Shared.Helpers
{
    public static class TaskUtil
    {
        public static async Task WaitWhile(Func<bool> condition, int frequency = 25, int timeout = -1)
        {
            var waitTask = Task.Run(async () =>
            {
                while (condition()) await Task.Delay(frequency);
            });

            // The default timeout of -1 makes Task.Delay never finish, so the wait is unbounded.
            // On timeout a warning is logged and TimeoutException is thrown, while the polling
            // task keeps running.
            if (waitTask != await Task.WhenAny(waitTask, Task.Delay(timeout)))
            {
                Logger.GarlelioLogger.AddWarning($"WhatWhile threw timeout exception");
                throw new TimeoutException();
            }
        }

        public static async Task WaitUntil(Func<bool> condition, int frequency = 25, int timeout = -1)
        {
            var waitTask = Task.Run(async () =>
            {
                while (!condition()) await Task.Delay(frequency);
            });

            if (waitTask != await Task.WhenAny(waitTask, Task.Delay(timeout)))
            {
                Logger.GarlelioLogger.AddWarning($"WaitUntil threw exception");
                throw new TimeoutException();
            }
        }
    }
}
