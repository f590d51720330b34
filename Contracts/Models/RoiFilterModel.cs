/*
 * Describes a rectangular region of interest as bindable properties: an enable flag, left, top,
 * right and bottom bounds, a WPF colour and an opacity. Each setter raises PropertyChanged through
 * OnPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Contracts.Models
{
    public class RoiFilterModel : INotifyPropertyChanged
    {
        private bool _enable;
        private Int32 _left;
        private Int32 _top;
        private Int32 _right;
        private Int32 _bottom;
        private Color _roiColor;
        private Byte _roiOpacity;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no argument is passed; the
        /// setters here pass their names explicitly anyway.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public RoiFilterModel()
        {
            // Defaults span X from -200 to 200 and 0 to 400 between Bottom and Top, so Top is the
            // larger value; nothing here enforces Left < Right or Bottom < Top.
            Enable = false;
            Left = -200;
            Right = 200;
            Top = 400;
            Bottom = 0;
            RoiColor = Colors.Magenta;
            RoiOpacity = 20;
        }
        public bool Enable
        {
            get { return _enable; }
            set
            {
                _enable = value;
                OnPropertyChanged("Enable");
            }
        }
        public Int32 Left
        {
            get { return _left; }
            set
            {
                _left = value;
                OnPropertyChanged("Left");
            }
        }
        public Int32 Top
        {
            get { return _top; }
            set
            {
                _top = value;
                OnPropertyChanged("Top");
            }
        }
        public Int32 Right
        {
            get { return _right; }
            set
            {
                _right = value;
                OnPropertyChanged("Right");
            }
        }
        public Int32 Bottom
        {
            get { return _bottom; }
            set
            {
                _bottom = value;
                OnPropertyChanged("Bottom");
            }
        }

        public Color RoiColor
        {
            get { return _roiColor; }
            set
            {
                _roiColor = value;
                OnPropertyChanged("RoiColor");
            }
        }
        /// <summary>
        /// A byte, so 0 to 255; it defaults to 20.
        /// </summary>
        public Byte RoiOpacity
        {
            get { return _roiOpacity; }
            set
            {
                _roiOpacity = value;
                OnPropertyChanged("RoiOpacity");
            }
        }
    }
}
