/*
 * View model for a dialog that edits one network adapter's IPv4 settings and applies them with
 * netsh. The constructor copies the adapter's address, subnet mask, gateway and DHCP flag into
 * three CInputIP fields and two opposite mode flags. SetIPWarning is passed to the address field
 * as its warning action and stores its result in _warning. SaveCommand reads _warning to ask for
 * confirmation, then closes the window and runs an elevated netsh command built from the fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Runtime.CompilerServices;

using TOF3DLibrary;
using System.Diagnostics;

namespace TOFViewer
{
    public class AdapterEditDialogVM : INotifyPropertyChanged
    {
        AdapterEditDialog _window;
        string _adapterName;
        string _warning;
        NetworkInterface _networkInterface;

        List<NetworkInterfaceUserControl> _AllNetworkInterfaceUserControls;
        List<DiscoveredSensor> _AllDiscoveredSensors;


        /// <summary>
        /// Setting either mode flag sets the other to its opposite and raises change events for
        /// both, so bound controls stay consistent.
        /// </summary>
        public Boolean UseAssigned
        {
            get
            {
                return _UseAssigned;
            }
            set
            {
                _UseAssigned = value;
                _UseDHCP = !_UseAssigned;
                NotifyPropertyChanged("UseAssigned");
                NotifyPropertyChanged("UseDHCP");            
            }
        }
        /// <summary>
        /// The mode at construction; the can-save predicate compares against it to detect a mode
        /// switch.
        /// </summary>
        Boolean _UseAssignedInitial;
        Boolean _UseAssigned;
     
        public Boolean UseDHCP
        {
            get
            {
                return _UseDHCP;
            }
            set
            {
                _UseDHCP = value;
                _UseAssigned = !_UseDHCP;
                NotifyPropertyChanged("UseDHCP");
                NotifyPropertyChanged("UseAssigned");          
            }
        }
        Boolean _UseDHCP;
        
        public CInputIP IPAddr
        {
            get; private set;
        }

        public CInputIP IPSubnet
        {
            get; private set;
        }

        public CInputIP  IPGateway
        {
            get; private set;
        }

        public CDoCommand Reboot
        {
            get; private set;
        }

        public string Header
        {
            get; private set;
        }

        /// <summary>
        /// Both lists are stored as references rather than copied, so SetIPWarning checks whatever
        /// they hold when it runs.
        /// </summary>
        public AdapterEditDialogVM(AdapterEditDialog window, NetworkInterface networkInterface,  List<NetworkInterfaceUserControl> allNetworkInterfaceUserControls, List<DiscoveredSensor> allDiscoveredSensors)
        {
            _window = window;
            _networkInterface = networkInterface;

            _AllNetworkInterfaceUserControls = allNetworkInterfaceUserControls;
            _AllDiscoveredSensors = allDiscoveredSensors;

            _adapterName = networkInterface.Name;

            // Only the address field gets a warning action; the subnet and gateway fields get
            // null.
            IPAddr = new CInputIP(null, "IP", 0, new CInputIP.GetWarningMessageAction(SetIPWarning));
            IPSubnet = new CInputIP(null, "SUBNET", 0, null);
            IPGateway = new CInputIP(null, "GATEWAY", 0, null);

            IPAddr.Set(networkInterface.IPAddress);
            IPSubnet.Set(networkInterface.SubnetMask);
            IPGateway.Set(networkInterface.Gateway);

            _UseDHCP = networkInterface.DHCPEnabled;
            // The fields are assigned directly instead of through the setters, so no change events
            // fire during construction.
            _UseAssigned = _UseAssignedInitial = !_UseDHCP; 

            Header = "Adapter Settings - " + _adapterName;
        }

        /// <summary>
        /// sets warning message if IP address is already in use
        /// </summary>
        /// <returns>warning message or empty string</returns>
        public string SetIPWarning()
        {
            // check if it's the IP address of the other network adapter
            foreach (NetworkInterfaceUserControl networkInterfaceUserControl in _AllNetworkInterfaceUserControls)
            {
                if (networkInterfaceUserControl.Interface.IPAddress != _networkInterface.IPAddress && networkInterfaceUserControl.Interface.IPAddress == IPAddr.StringVal)
                {
                    _warning = IPAddr.StringVal + " IP address already in use by another network adapter";
                    return _warning;
                }
            }

            // Sensor addresses are compared as exact strings with the field's text.
            foreach (DiscoveredSensor discoveredSensor in _AllDiscoveredSensors)
            {
                if (discoveredSensor.Descriptor.IPAddress == IPAddr.StringVal)
                {
                    _warning = IPAddr.StringVal + " IP address already in use by a sensor";
                    return _warning;
                }
            }

            if (IPAddr.StringVal.StartsWith("169.254."))
            {
                _warning = "DHCP auto - ip address (starts with 169.254.*.*) not recommended";
                return _warning;
            }

            // An empty string means no warning, which is the value SaveCommand tests for.
            _warning = "";
            return _warning;
        }

        /// <summary>
        /// saves netwok settings when preseed
        /// </summary>
        /// <returns>delegate command</returns>
        public DelegateCommand SaveCommand
        {
            // A new DelegateCommand is built each time the property is read.
            get
            {
                return new DelegateCommand
                    (
                      () =>
                      {
                          // When the last check produced a warning, nothing is applied unless the
                          // user answers Yes.
                          if(_warning != "")
                          {
                               MessageBoxResult rc = MessageBox.Show(_warning + "\nAre you sure to continue?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                               if(rc == MessageBoxResult.No)
                                    return;
                          }

                          string netshArguments = "interface ip set address \"" + (_adapterName ?? "").Replace("\"", "") + "\" ";

                          if (UseDHCP)
                          {
                              netshArguments += "dhcp";
                          }   
                          else
                          {
                              netshArguments += "static " + IPAddr.StringVal + " " + IPSubnet.StringVal + " " + IPGateway.StringVal;
                          }


                          // The dialog is closed with DialogResult true before netsh starts, so
                          // the caller sees success even if netsh fails to start or returns an
                          // error.
                          _window.DialogResult = true;
                          _window.Close();

                          Process process = new Process();

                          ProcessStartInfo psi;

                          psi = new ProcessStartInfo("netsh", netshArguments);
                          // The "runas" verb, which requests elevation, only works with
                          // UseShellExecute true, and output redirection is not allowed with shell
                          // execution.
                          psi.UseShellExecute = true;
                          psi.RedirectStandardOutput = false;
                          psi.RedirectStandardError = false;
                          psi.WindowStyle = ProcessWindowStyle.Hidden;
                          psi.Verb = "runas";
                          process.StartInfo = psi;
                          try
                          {
                              // Start throws if the process cannot be launched, for example when
                              // the user declines the elevation prompt; the window is already
                              // closed by then.
                              process.Start();
                          }
                          catch(Exception)
                          {
                              // ignores and closes dialog
                              return;
                          }
                          // This loop spins the calling thread until netsh exits.
                          while (!process.HasExited)
                          {}
                          int ExitCode = process.ExitCode;
                      },
                      () => // can save
                      {
                          // With no field edits, only a mode switch enables saving. With edits,
                          // all three fields must be valid unless the mode was switched to DHCP.
                          if (!(IPAddr.IsChanged || IPSubnet.IsChanged ||  IPGateway.IsChanged) )
                          {
                              if(_UseAssigned != _UseAssignedInitial)
                                  return true;
                              return false;
                          }

                          if (IPAddr.IsValid && IPSubnet.IsValid &&  IPGateway.IsValid)
                                  return true;

                          // Fields were edited and at least one is invalid. Saving is still
                          // allowed after a switch to DHCP, since the dhcp command passes none of
                          // the field values.
                          return _UseDHCP && _UseAssigned != _UseAssignedInitial;

                      }
                    );
            }
        }

        /// <summary>
        /// closes window
        /// </summary>
        /// <returns>delegate command</returns>
        public DelegateCommand CloseWindowCommand
        {
            get
            {
                return new DelegateCommand
                    (
                      () =>
                      {
                          // Closes the window without setting DialogResult, so nothing is applied.
                          _window.Close(); return;
                      },
                      () =>
                      {
                          return true;
                      }
                    );
            }
        }

        /// <summary>
        /// property changed implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is given. The mode setters
        /// pass names explicitly because each one also notifies its sibling property.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] String propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
