/*
 * Holds the machine's id, name and registration status, and drives an inline rename.
 * MachineNameEditCommand creates an EditModel seeded with the stored name and exposes it through
 * MachineNameEdit. Cancelling clears that edit; confirming calls
 * MachineController.SetMachineNameAsync with the edited text. The rename command and the edit's
 * Cancel and Confirm commands share the group name "MachineNameEdit", which is also the property
 * name used in notifications. The rename can start only when no edit is open and the machine of
 * AppModel.Instance is Registered.
 */
using System;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Registration;

namespace DorneDex.App.Context.Model.Machine
{
    public class MachineModel: DataModel
    {
        #region Fields

        private int _machineId;
        private string _machineName;
        private EditModel<string> _machineNameEdit;

        #endregion

        #region Properties

        #region MachineId

        public int MachineId
        {
            get => _machineId;
            set
            {
                if (_machineId != value)
                {
                    RaisePropertyChanging(nameof(MachineId));
                    _machineId = value;
                    RaisePropertyChanged(nameof(MachineId));
                }
            }
        }

        #endregion

        #region MachineName

        public string MachineName
        {
            // Falls back to Environment.MachineName while the field is null but does not store it,
            // so the field stays null until a name is set.
            get => _machineName ?? Environment.MachineName;
            set
            {
                if (_machineName != value)
                {
                    RaisePropertyChanging(nameof(MachineName));
                    _machineName = value;
                    RaisePropertyChanged(nameof(MachineName));
                }
            }
        }

        #endregion

        #region MachineNameEdit

        /// <summary>
        /// Equals "MachineNameEdit", so it serves both as the property name in notifications and as
        /// the group name of the commands.
        /// </summary>
        internal const string MachineNameEditCommandGroup = nameof(MachineNameEdit);

        public EditModel<string> MachineNameEdit
        {
            get => _machineNameEdit;
            internal set
            {
                if (!ReferenceEquals(_machineNameEdit, value))
                {
                    RaisePropertyChanging(MachineNameEditCommandGroup);
                    _machineNameEdit = value;
                    RaisePropertyChanged(MachineNameEditCommandGroup);
                }
            }
        }

        /// <summary>
        /// Seeded from the field, not the property, so the edit starts as null when no name was
        /// set, even though MachineName shows the environment name.
        /// </summary>
        private EditModel<string> CreateMachineNameEdit() =>
            new EditModel<string>(_machineName) {
                OnCancel = x => { MachineNameEdit = null; },
                OnCanConfirm = x => !string.IsNullOrWhiteSpace(x),
                OnConfirm = (x, ct) => MachineController.SetMachineNameAsync(this, x as string, ct),
                OnValidateProperty = (x, e) => 
                    !string.IsNullOrWhiteSpace(e.Value) 
                        ? null 
                        : Strings.Ui_AgentNameEmptyError,

                CancelCommand = { GroupName = MachineNameEditCommandGroup },
                ConfirmCommand = { GroupName = MachineNameEditCommandGroup }
            };


        #endregion

        #region RegistrationStatus

        private volatile EnumModel<RegistrationStatus> _registrationStatus;

        public EnumModel<RegistrationStatus> RegistrationStatus
        {
            get
            {
                if (_registrationStatus == null)
                {
                    lock (SyncRoot)
                    {
                        if (_registrationStatus == null)
                        {
                            // Created with the parameterless constructor, so the property is never
                            // null before a status is assigned.
                            _registrationStatus = new EnumModel<RegistrationStatus>();
                        }
                    }
                }

                return _registrationStatus;
            }
            set
            {
                // Null throws ArgumentNullException before the comparison.
                if (_registrationStatus != (value ?? throw new ArgumentNullException(nameof(RegistrationStatus))))
                {
                    RaisePropertyChanging(nameof(RegistrationStatus));
                    _registrationStatus = value;
                    RaisePropertyChanged(nameof(RegistrationStatus));
                }
            }
        }

        #endregion

        #region MachineNameEditCommand

        private volatile RelayCommand _machineNameEditCommand;

        public RelayCommand MachineNameEditCommand
        {
            get
            {
                if (_machineNameEditCommand == null)
                {
                    lock (SyncRoot)
                    {
                        if (_machineNameEditCommand == null)
                        {
                            _machineNameEditCommand = new RelayCommand(
                                x => { MachineNameEdit = CreateMachineNameEdit(); }, 
                                x => MachineNameEdit == null && AppModel.Instance.Machine.RegistrationStatus == Registration.RegistrationStatus.Registered,
                                groupName: MachineNameEditCommandGroup);
                        }
                    }
                }

                return _machineNameEditCommand;
            }
        }

        #endregion

        #endregion

        #region Initialization

        public MachineModel()
        {
        }

        /// <summary>
        /// The field is set directly, so no events are raised; a null name keeps the environment
        /// fallback.
        /// </summary>
        public MachineModel(string machineName) : this()
        {
            _machineName = machineName;
        }

        #endregion
    }
}
