/*
 * Tracks whether the machine has a network connection and publishes it through the State property
 * with PropertyChanged notifications. The constructor subscribes to the static NetworkChange
 * events and queues a first check on the thread pool. Each address or availability change queues
 * another check, and Refresh runs one on the caller's thread. Every check passes through
 * Validating before it settles on Online or Offline, so PropertyChanged can be raised on
 * thread-pool threads.
 */
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Threading;
using Basis.Tools;
using Elrovia.Elster.MicroKernel.Contract;
using Elrovia.Elster.Versendeliste.Data.DataContract;

namespace Elrovia.Elster.Versendeliste
{
    internal class ConnectionManager: INotifyPropertyChanged, IDisposable
    {
        public enum OnlineStates
        {
            Online,
            Offline,
            Validating
        }

        private OnlineStates _State;
        private readonly System.Collections.Generic.Dictionary<string, OptionElement> _OptionList;

        public event PropertyChangedEventHandler PropertyChanged;

        public ConnectionManager(System.Collections.Generic.Dictionary<string, OptionElement> optionList)
        {
            _OptionList = optionList;
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            ThreadPool.QueueUserWorkItem(a => { UpdateNetworkInfo(); });
        }

        /// <summary>
        /// Unsubscribing matters because the static NetworkChange events keep a reference to this
        /// instance and would otherwise keep calling it.
        /// </summary>
        public void Dispose()
        {
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
        }

        private void UpdateNetworkInfo()
        {
            WacLog.Trace.TraceInformation("UpdateNetworkInfo");

            // Setting Validating first lets listeners see a transition even when the result is
            // unchanged: Online goes to Validating and back to Online, which raises two
            // notifications.
            State = OnlineStates.Validating;
            State = NetworkInterface.GetIsNetworkAvailable() ? OnlineStates.Online : OnlineStates.Offline;
        }

        public OnlineStates State
        {
            get { return _State; }
            private set
            {
                // Assigning the current value raises no notification.
                if (_State == value) { return; }

                _State = value;
                OnPropertyChanged("State");
            }
        }

        public void Refresh()
        {
            UpdateNetworkInfo();
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            WacLog.Trace.TraceInformation(propertyName);

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            WacLog.Trace.TraceInformation("OnNetworkAddressChanged");
            ThreadPool.QueueUserWorkItem(a => { UpdateNetworkInfo(); });
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            WacLog.Trace.TraceInformation("OnNetworkAvailabilityChanged");
            ThreadPool.QueueUserWorkItem(a => { UpdateNetworkInfo(); });
        }
    }
}
