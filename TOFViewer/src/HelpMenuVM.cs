/*
 * Holds the state behind a help menu: a fixed list of two help documents and a flag for whether
 * help is open. Executing the open command sets that flag. Picking a document raises
 * PropertyChanged, hands its file path to HelpProvider.ShowHelp and then blanks its name.
 * NotifyPropertyChanged raises the event with the calling property's name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TOFViewer
{
    public class HelpMenuVM : INotifyPropertyChanged
    {
        private bool _isHelpOpen;
        private HelpDocument _selectedHelpMenuItem;

        public List<HelpDocument> _helpMenu = new List<HelpDocument>()
        {
            new HelpDocument(){Name = "Instruction Manual",File = "Documentation/ZMX 3D ToF Bin Fill Sensor IM.pdf"},
            new HelpDocument(){Name = "Quick Start Guide",File = "Documentation/ZMX 3D ToF Bin Fill Sensor QSG.pdf"}
        };

        public HelpMenuVM()
        {
        }

        public List<HelpDocument> HelpMenu
        {
            get { return _helpMenu; }
        }

        /// <summary>
        /// Each read builds a new command. It ignores its parameter and only sets IsHelpOpen to
        /// true, which raises PropertyChanged.
        /// </summary>
        public DelegateCommand OpenHelpCommand
        {
            get
            {
                return new DelegateCommand(param =>
                {
                    IsHelpOpen = true;
                });
            }
        }

        public bool IsHelpOpen
        {
            get { return _isHelpOpen; }
            set
            {
                _isHelpOpen = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public HelpDocument SelectedHelpMenuItem
        {
            get { return _selectedHelpMenuItem; }
            set
            {
                _selectedHelpMenuItem = value;
                NotifyPropertyChanged();
                HelpProvider.ShowHelp(_selectedHelpMenuItem.File);
                // HelpDocument is a struct, so this clears the name on the stored copy only, and
                // the HelpMenu entries keep their names.
                _selectedHelpMenuItem.Name = String.Empty;
            }
        }

        private void NotifyPropertyChanged([CallerMemberName]string property = null)
        {
            // Copying to a local means an unsubscribe between the null check and the call cannot
            // cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        public struct HelpDocument
        {
            public String Name { get; set; }
            public String File;
        }
    }
}
