// Stand-in for the Firebase app and its Unity task helpers (Firebase, Firebase.Extensions; not the real Firebase code): the
// services that the game uses are here in process, so nothing is missing, and continuations run on the main thread a frame later.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available
    }

    public static class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        public static void ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            UnityEngine.EngineLoop.NextFrame(() => continuation(task));
        }
    }
}
