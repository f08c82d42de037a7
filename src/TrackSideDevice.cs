/*
 * A Device that owns input and output IO item lists, whose DeviceName always follows the device
 * Name.
 */
using System.Collections.Generic;

namespace 线路绘图工具
{
    public class TrackSideDevice : Device
    {
        public List<IOItem> InputRelays { get; set; }
        public List<IOItem> OutputRelays { get; set; }

        public override string Name
        {
            get
            {
                return name_;
            }
            set
            {
                // The base constructor sets Name before these lists exist, so ChangeDeviceName
                // must accept null.
                base.Name = value;
                ChangeDeviceName(value, InputRelays);
                ChangeDeviceName(value, OutputRelays);
            }
        }

        private void ChangeDeviceName(string value, List<IOItem> relays)
        {
            if (relays == null)
                return;
            foreach (var relay in relays)
            {
                relay.DeviceName = value;
            }
        }

        public TrackSideDevice()
        {
            InputRelays = new List<IOItem>();
            OutputRelays = new List<IOItem>();
        }

        /// <summary>
        /// An empty hook. IOTableWindow.AddDevice calls it before reading the relay lists.
        /// </summary>
        internal virtual void AddDefaultRelays()
        {
        }
    }
}
