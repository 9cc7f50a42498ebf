// Stands in for MvvmCross core (not served here): small working replacement of view-model to view interactions.
using System;
using MvvmCross.Base;

namespace MvvmCross.ViewModels
{
    public interface IMvxInteraction<T>
    {
        event EventHandler<MvxValueEventArgs<T>> Requested;
    }

    /// <summary>
    /// Raise hands the request to every view subscribed to Requested, synchronously.
    /// </summary>
    public class MvxInteraction<T> : IMvxInteraction<T>
    {
        public event EventHandler<MvxValueEventArgs<T>> Requested;

        public void Raise(T request)
        {
            Requested?.Invoke(this, new MvxValueEventArgs<T>(request));
        }
    }
}
