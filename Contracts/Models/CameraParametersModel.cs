/*
 * Holds camera settings (role, exposure time, frame rate, X and Y reversal and a parameters
 * directory) as bindable properties; each setter stores the value and then raises PropertyChanged
 * with the property's name, even when the value is unchanged.
 */
using System;
using System.ComponentModel;

namespace Contracts.Models
{
    public class CameraParametersModel: INotifyPropertyChanged
    {

        /// <summary>
        /// A new model has no role; exposure, frame rate and the reversal flags start at zero and
        /// false.
        /// </summary>
        RoleEnum _role = RoleEnum.crNone;
        

        private UInt16 _exposuretime; 
        private UInt16 _framerate;
        
        private Boolean _reversex; 
        private Boolean _reversey;
        /// <summary>
        /// Starts empty rather than null, so ParametersDir returns a string before anything sets
        /// it.
        /// </summary>
        private string _parametersDir = "";

        public CameraParametersModel()
        {
            
        }

        public RoleEnum Role
        {
            get
            {
                return this._role;
            }
            set
            {
                this._role = value;
                // Raised after the field is written, so handlers that read Role see the new value;
                // with no subscribers the call is skipped.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Role"));
            }
        }

        public UInt16 ExposureTime
        {
            get
            {
                return this._exposuretime;
            }
            set
            {
                this._exposuretime = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ExposureTime"));
            }
        }
        public UInt16 FrameRate
        {
            get
            {
                return this._framerate;
            }
            set
            {
                this._framerate = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FrameRate"));
            }
        }
        public Boolean ReverseX
        {
            get
            {
                return this._reversex;
            }
            set
            {
                this._reversex = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReverseX"));
            }
        }
        public Boolean ReverseY
        {
            get
            {
                return this._reversey;
            }
            set
            {
                this._reversey = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReverseY"));
            }
        }

        public string ParametersDir
        {
            get
            {
                return this._parametersDir;
            }
            set
            {
                this._parametersDir = value;
                // The names are string literals, so renaming a property without also changing its
                // string leaves listeners waiting for the old name.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ParametersDir"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nested, so outside code names it CameraParametersModel.RoleEnum.
        /// </summary>
        public enum RoleEnum
        {
            crMaster,
            crSlave,
            crNone
        }
    }
}
