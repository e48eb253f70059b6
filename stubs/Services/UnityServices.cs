// Stand-in for Unity Services Core (UnityServices and its exceptions): the cloud services cannot be had here.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized,
        Initializing,
        Initialized
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync()
        {
            // This stub goes straight to Initialized without passing through Initializing or
            // contacting any service, unlike Unity Services Core.
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }

        [ModuleInitializer]
        internal static void Hook()
        {
            EngineLoop.Resetting += () => State = ServicesInitializationState.Uninitialized;
        }
    }

    public class RequestFailedException : Exception
    {
        public RequestFailedException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    public class ServicesInitializationException : Exception
    {
        public ServicesInitializationException(string message) : base(message)
        {
        }
    }
}
