// Stand-in for the host's change monitor (the host program is not here): tracks which monitored controls differ from their first shown value.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace Basis.Windows.Forms.ChangeMonitoring
{
    public class ChangeMonitorProvider : Component
    {
        private readonly Dictionary<Control, string> _Events = new Dictionary<Control, string>();
        private readonly Dictionary<Control, string> _ValueNames = new Dictionary<Control, string>();
        private readonly Dictionary<Control, object> _Initial = new Dictionary<Control, object>();
        private readonly HashSet<Control> _Monitored = new HashSet<Control>();
        private readonly List<Control> _Changed = new List<Control>();

        public event EventHandler AfterChangeCountChanged;

        /// <summary>
        /// The monitored controls whose value differs from the value they had once shown.
        /// </summary>
        public IList<Control> ChangedControls
        {
            get { return _Changed.AsReadOnly(); }
        }

        public void SetChangeEventToMonitor(Control control, string eventName)
        {
            if (_Events.ContainsKey(control))
            {
                return;
            }
            _Events[control] = eventName;
            EventInfo info = control.GetType().GetEvent(eventName);
            MethodInfo handler = GetType().GetMethod(nameof(OnMonitoredEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            info.AddEventHandler(control, Delegate.CreateDelegate(info.EventHandlerType, this, handler));
            // The starting value is taken once the control is shown and its bindings have settled.
            control.HandleCreated += (s, e) =>
            {
                _Initial.Remove(control);
                control.BeginInvoke(new Action(() => _Initial[control] = ReadValue(control)));
            };
            if (control.IsHandleCreated)
            {
                _Initial[control] = ReadValue(control);
            }
        }

        public void SetMonitor(Control control, bool monitor)
        {
            if (monitor)
            {
                _Monitored.Add(control);
            }
            else
            {
                _Monitored.Remove(control);
            }
        }

        public void SetValueName(Control control, string propertyName)
        {
            _ValueNames[control] = propertyName;
        }

        private object ReadValue(Control control)
        {
            return _ValueNames.TryGetValue(control, out string name) ? control.GetType().GetProperty(name).GetValue(control) : control.Text;
        }

        private void OnMonitoredEvent(object sender, EventArgs e)
        {
            var control = (Control)sender;
            if (!_Monitored.Contains(control) || !_Initial.TryGetValue(control, out object initial))
            {
                return;
            }
            int count = _Changed.Count;
            _Changed.Remove(control);
            if (!Equals(initial, ReadValue(control)))
            {
                _Changed.Add(control);
            }
            if (count != _Changed.Count)
            {
                AfterChangeCountChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
