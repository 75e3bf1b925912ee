// Stand-in for Google Mobile Ads' initialization listener and status types.
using System.Collections.Generic;

namespace Android.Gms.Ads.Initialization
{
    /// <summary>
    /// Per-adapter status types that an initialization-complete listener receives, keyed by adapter
    /// name.
    /// </summary>
    public enum AdapterStatusState
    {
        NotReady,
        Ready
    }

    public interface IAdapterStatus
    {
        string Description { get; }

        int Latency { get; }

        AdapterStatusState InitializationState { get; }
    }

    public interface IInitializationStatus
    {
        IDictionary<string, IAdapterStatus> AdapterStatusMap { get; }
    }

    public interface IOnInitializationCompleteListener
    {
        void OnInitializationComplete(IInitializationStatus initializationStatus);
    }
}
