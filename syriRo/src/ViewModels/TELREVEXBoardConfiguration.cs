using System;
using System.ComponentModel;
using hCommunicationProtocol.TELREVEX;
using hSharedStringsPCL.Properties;
using syriRo.Protocol;

namespace syriRo.ViewModels
{
    /// <summary>
    /// One board as the boards configuration page edits it: its type, whether it carries the
    /// optional pumps board, and the circuits it serves.
    /// </summary>
    public class TELREVEXBoardConfiguration : INotifyPropertyChanged
    {
        private E_BoardType _Type = E_BoardType.PCPSequential;
        private bool _HasOptionalPumpsBoard;

        public TELREVEXBoardConfiguration(int pBoardIndex)
        {
            BoardIndex = pBoardIndex;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int BoardIndex { get; private set; }

        public E_BoardType Type
        {
            get { return _Type; }
            set
            {
                if (_Type != value)
                {
                    _Type = value;
                    OnPropertyChanged("Type");
                    OnPropertyChanged("SelectedTypeStr");
                }
            }
        }

        /// <summary>
        /// The type as the page's list shows it.
        /// </summary>
        public String SelectedTypeStr
        {
            get { return Type == E_BoardType.PCPSimultaneous ? Resources.PCPSimultaneous : Resources.PCPSequential; }
            set { Type = value == Resources.PCPSimultaneous ? E_BoardType.PCPSimultaneous : E_BoardType.PCPSequential; }
        }

        public bool HasOptionalPumpsBoard
        {
            get { return _HasOptionalPumpsBoard; }
            set
            {
                if (_HasOptionalPumpsBoard != value)
                {
                    _HasOptionalPumpsBoard = value;
                    OnPropertyChanged("HasOptionalPumpsBoard");
                }
            }
        }

        /// <summary>
        /// Every board serves the circuits of its 24 pump outputs.
        /// </summary>
        public int NOfReservedCircuits
        {
            get { return TELREVEXBoardIndexCircuits.PumpsPerBoard; }
        }

        private void OnPropertyChanged(string pPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }
    }
}
