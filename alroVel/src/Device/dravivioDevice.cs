/*
 * Base class for a connected device. It keeps the latest value per attribute, tracks commands that
 * are still pending, and raises weak events when values, connection state or commands change. The
 * constructor calls the SetSupportedCommands hook, where subclasses fill supportedCommands.
 * StartCommand then accepts a command only if its type is supported and it is not already pending.
 * FinishCommandWithResult removes the command, runs its finish handler and raises CommandFinished.
 * Readers feed values through the RecordValue overloads, which turn a ReaderSource into a priority
 * before storing. DeviceInfo and Settings are each write-once, and RecordValue and Name
 * dereference devInfo, so DeviceInfo must be set before values arrive.
 */
using System;
using System.Linq;
using alroVel.Device.Command;
using alroVel.Device.ValueReader;
using alroVel.Device.PedalData;
using System.Collections.Generic;

namespace alroVel.Device
{
    public abstract class dravivioDevice : dravivioPropertyChangeNotificator, IDeviceValuesProvider
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        /// <summary>
        /// Latest value per attribute. Every read and write locks on this dictionary, so only one
        /// value is stored per attribute at a time.
        /// </summary>
        private Dictionary<dravivioAttribute, dravivioDeviceAttributeValue> recordedValues = new Dictionary<dravivioAttribute, dravivioDeviceAttributeValue>();
        /// <summary>
        /// Status seen at the previous Connect call. Connect compares against it so that
        /// notifications are raised only when ConnectionStatus actually differs.
        /// </summary>
        private dravivioDeviceConnectionStatus lastConnectionStatus = dravivioDeviceConnectionStatus.Disconnected;
        /// <summary>
        /// Stays null until a subclass fills it in SetSupportedCommands. While it is null,
        /// SupportCommandType returns false and StartCommand rejects every command.
        /// </summary>
        protected dravivioDeviceCommandType[] supportedCommands;
        protected dravivioIDeviceEnvironment settings;
        protected dravivioWeakEvent<DeviceAction> _ConnectionStatusChanged;
        private dravivioWeakEvent<dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction> _NewValue;
        private dravivioWeakEvent<dravivioDeviceCommandAction> _CommandFinished;
        /// <summary>
        /// Commands that have been accepted but not yet finished, guarded by a lock on the list.
        /// StartCommand refuses duplicates, so a command is in the list at most once.
        /// </summary>
        protected List<dravivioDeviceCommand> commandsToCall = new List<dravivioDeviceCommand>();

        protected dravivioDeviceInfo devInfo;

        /// <summary>
        /// Calls a virtual method from the base constructor. A subclass override therefore runs
        /// before the subclass constructor body and must not depend on state set there.
        /// </summary>
        public dravivioDevice()
            => SetSupportedCommands();

        public abstract dravivioDeviceMainType MainType { get; }
        public abstract void Disconnect();

        /// <summary>
        /// Returns false for a null command, an unsupported type, or a command already pending
        /// (checked with the list's Contains). True means the command is recorded as pending;
        /// nothing is sent here.
        /// </summary>
        public virtual bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (cmd == null)
                return false;

            if (!SupportCommandType(cmd.CommandType))
                return false;

            lock (commandsToCall)
            {
                if (commandsToCall.Contains(cmd)) // maybe only exception
                    return false;

                commandsToCall.Add(cmd);
            }
            return true;
        }

        public dravivioDeviceInfo DeviceInfo
        {
            get { return devInfo; }
            // Write-once: while devInfo is null any assignment is accepted; after a non-null value
            // is stored, further sets throw.
            set
            {
                if (devInfo != null)
                {
                    throw new InvalidOperationException("cannot rewrite device info");
                }
                devInfo = value;
            }
        }

        public event DeviceAction ConnectionStatusChanged
        {
            add { _ConnectionStatusChanged += value; }
            remove { _ConnectionStatusChanged -= value; }
        }

        internal virtual dravivioIDeviceEnvironment Settings
        {
            get { return settings; }
            // Assigning the same instance again is a no-op. A different value after one is stored
            // throws, so settings is effectively set once.
            set
            {

                if (settings == value)
                    return;
                if (settings != null)
                {
                    throw new InvalidOperationException("Cannot rewrite settings environment here is possible just one time setup");
                }
                settings = value;
            }
        }

        public virtual dravivioDeviceConnectionStatus ConnectionStatus
            => dravivioDeviceConnectionStatus.Disconnected;

        /// <summary>
        /// The attribute is added to devInfo's supported list before storing. The stored value is
        /// replaced when it is no longer valid or its priority is lower than or equal to the new
        /// one. Example: stored priority 5 and still valid, new priority 3, so the old value is
        /// kept; new priority 5, so it is replaced. NewValue is raised on every call, even when the
        /// value was not stored.
        /// </summary>
        protected virtual void RecordValue(dravivioAttribute atr, double value, int priority)
        {
            devInfo.AddSupportedAttribute(atr);
            var newValue = new dravivioDeviceAttributeValue(this, atr, value, priority);
            lock (recordedValues)
            {
                if (recordedValues.ContainsKey(atr))
                {
                    var oldVal = recordedValues[atr];
                    //if actual value is valid and have greated priority value is not writen
                    if (!oldVal.IsValid || oldVal.Priority <= priority)
                        recordedValues[atr] = newValue;
                }
                else
                    recordedValues[atr] = newValue;
            }

            CallEvent(_NewValue, newValue);
        }

        public void RecordValue(dravivioAttributeValue value, ReaderSource source)
        {
            if (value == null)
                return;
            // A null value is ignored; the priority comes from dravivioDevicePriorities for this
            // source and attribute.
            RecordValue(value.Attribute, value.Value, dravivioDevicePriorities.GetPriorityForReader(source, value.Attribute));
        }

        protected void RecordValue(dravivioAttribute atr, double value, ReaderSource source)
        {
            RecordValue(atr, value, dravivioDevicePriorities.GetPriorityForReader(source, atr));
        }
        /// <summary>
        /// A null array is ignored. Each element goes through the same priority rule, so at equal
        /// priority a later element overwrites an earlier one for the same attribute.
        /// </summary>
        public void RecordValues(dravivioAttributeValue[] values, ReaderSource source)
        {
            if (values == null)
                return;
            foreach (var value in values)
            {
                RecordValue(value.Attribute, value.Value, dravivioDevicePriorities.GetPriorityForReader(source, value.Attribute));
            }
        }

        public event dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction NewValue
        {
            add { _NewValue += value; }
            remove { _NewValue -= value; }
        }

        public event dravivioDeviceCommandAction CommandFinished
        {
            add { _CommandFinished += value; }
            remove { _CommandFinished -= value; }
        }

        public string Name
        {
            get
            {
                // When no user-defined name is set, this falls back to the device's own ToString.
                // Otherwise it returns devInfo.Name, which by default yields UserDefinedName.
                if (string.IsNullOrEmpty(devInfo.UserDefinedName))
                    return ToString();
                else
                    return devInfo.Name;
            }
            set { devInfo.UserDefinedName = value; }
        }
        //provides an optional remote control interface or none at all
        public virtual dravivioIDeviceRemoteControl RemoteControl => this as dravivioIDeviceRemoteControl;
        //provides an optional pedal data interface or none at all
        public virtual IPedalDataProvider PedalDataProvider => this as IPedalDataProvider;
        /// <summary>
        /// The base implementation only raises notifications: PropertyChanged and
        /// ConnectionStatusChanged fire when ConnectionStatus differs from the last remembered
        /// status, and the status is then remembered. Repeated calls without a status change raise
        /// nothing.
        /// </summary>
        public virtual void Connect()
        {
            if (lastConnectionStatus != ConnectionStatus)
            {
                OnPropertyChanged(nameof(ConnectionStatus));
                CallEvent(_ConnectionStatusChanged, this);
            }
            lastConnectionStatus = ConnectionStatus;
        }
        public bool SupportCommandType(dravivioDeviceCommandType commandType)
        {
            if (supportedCommands == null)
                return false;
            return supportedCommands.Contains(commandType);
        }
        protected virtual void SetSupportedCommands() { }

        public dravivioDeviceAttributeValue[] CurrentValues
        {
            get
            {
                // Filters to values that are still valid; expired entries stay in the dictionary
                // but are not returned.
                lock (recordedValues)
                    return recordedValues.Values.Where(x => x.IsValid).ToArray();
            }
        }

        public dravivioDeviceAttributeValue GetCurrentValueByAttribute(dravivioAttribute AttributeType)
        {
            // Returns the stored value even if it has expired, or null when the attribute was
            // never recorded, so callers must check IsValid themselves.
            lock (recordedValues)
                return recordedValues.GetValueOrDefault(AttributeType);
        }

        protected void FinishCommandWithFailResult(dravivioDeviceCommand cmd, string errMessage)
            => FinishCommandWithResult(cmd, new dravivioDeviceCommandFailResult(errMessage));

        public void FinishCommandWithResult(dravivioDeviceCommand cmd, dravivioDeviceCommandResult result)
        {
            // Ignored when either argument is null or the command is not pending. A second finish
            // of the same command therefore runs no handler and raises no event. The handler and
            // event run outside the lock.
            if (cmd == null || result == null)
                return;
            lock (commandsToCall)
            {
                if (!commandsToCall.Contains(cmd))
                    return;
                commandsToCall.Remove(cmd);
            }
            cmd.FinishHandler(this, result);
            CallEvent(_CommandFinished, this, cmd);
        }
    }
}
