/*
 * User control that displays one OBDParameter as an animated value over a scale image. Setting
 * parameter chooses the image, a display range from minValue to maxValue, and unit labels, based
 * on the parameter's Mode followed by its PID. UpdateValue reads the parameter's current text,
 * clamps it to the parameter's own range, maps it into the display range, adds offset and assigns
 * Value, which retargets and restarts the storyboard. Double-clicking opens ParametersWindow to
 * swap the displayed parameter. The control is its own DataContext and raises PropertyChanged for
 * its bound properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Globalization;
using VALNEBEX.Data;
using VALNEBEX.Common;
using VALNEBEX.Forms;

namespace VALNEBEX.UI
{
    /// <summary>
    /// Логика взаимодействия для AnalogGauge.xaml
    /// </summary>
    public partial class AnalogGauge : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Both the storyboard and the animation come from the control's resources; the constructor
        /// adds the animation to the storyboard, and Value retargets it.
        /// </summary>
        private Storyboard sb;
        DoubleAnimation an;
        /// <summary>
        /// Holds the first non-zero Scale that was assigned, and stays 0 until then.
        /// </summary>
        private double startScale;
        /// <summary>
        /// Angle added to every mapped value. The constructor also sets TransRotate to this angle,
        /// so a gauge without a parameter rests at -135.
        /// </summary>
        private double offset;
        
        /// <summary>
        /// Display range in the units of Value before offset is added. It is set per parameter
        /// kind, for example 0 to 270 for most kinds.
        /// </summary>
        public double minValue
        {
            get;
            set;
        }
        public double maxValue
        {
            get;
            set;
        }
        /// <summary>
        /// Must be set before a double-click, because it supplies the parameter list, the main
        /// window and the gauges ag1 to ag5.
        /// </summary>
        public OBDEngine engine
        {
            get;
            set;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public AnalogGauge()
        {
            InitializeComponent();

            sb = (Storyboard)this.TryFindResource("sb");
            an = (DoubleAnimation)this.TryFindResource("an");
            // Both resources must exist in the control's XAML, because TryFindResource returns
            // null when a key is absent.
            sb.Children.Add(an);

            startScale=0;
            offset = -135;
            TransRotate.Angle = offset;
            this.DataContext = this;
        }

        private void CtrAnalogGauge_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A wait cursor is shown while the modal picker is open and is reset afterwards.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            ParametersWindow paramWindow = new ParametersWindow(engine, engine.main);
            paramWindow.ShowDialog();
            if(paramWindow.selParam!=null)
            {
                OBDParameter oldparam = parameter;
                parameter = paramWindow.selParam;

                // The old parameter's IsOnGauge is cleared only when none of the five main-window
                // gauges still shows it, so a parameter shared by two gauges stays marked when one
                // of them switches away.
                if (oldparam!=null 
                    && engine.main.ag1.parameter != oldparam 
                    && engine.main.ag2.parameter != oldparam 
                    && engine.main.ag3.parameter != oldparam 
                    && engine.main.ag4.parameter != oldparam 
                    && engine.main.ag5.parameter != oldparam )
                        oldparam.IsOnGauge = false;
            }
            this.Cursor = null;
        }

        private double _scale;
        public double Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                _scale = value;
                // A value of 0 leaves startScale waiting, so only the first non-zero scale is
                // recorded.
                if (startScale == 0)
                {
                    startScale = _scale;
                }
                OnPropertyChanged("Scale");
            }
        }


        private double _value;
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
                // an.To must be set before Begin, so that the restarted storyboard animates toward
                // the new value.
                an.To = Value;
                sb.Begin();
            }
        }

        
        private OBDParameter _parameter;
        public OBDParameter parameter
        {
            get
            {
                return _parameter;
            }
            set
            {
                // Assigning null only stores it; the image, range and labels keep the previous
                // parameter's values.
                _parameter = value;
                if (_parameter!=null)
                {
                    shortName = parameter.ShortName;
                    // The switch key is the concatenation of Mode and PID. Any key not listed gets
                    // the plain scale, a range of 0 to 270 and no unit labels.
                    switch (_parameter.Mode+_parameter.PID)
                    {
                        case "010D":
                            imgSkala.Source = new BitmapImage(new System.Uri("/VALNEBEX;component/Images/skala010D.png", UriKind.RelativeOrAbsolute));
                            minValue = 0;
                            maxValue = 255;
                            jmLine1 = parameter.Unit;
                            jmLine2 = "";
                            break;
                        case "010C":
                        case "0122":
                            imgSkala.Source = new BitmapImage(new System.Uri("/VALNEBEX;component/Images/skala010C.png", UriKind.RelativeOrAbsolute));
                            minValue = 0;
                            maxValue = 270;
                            jmLine1 = parameter.Unit;
                            // Only these two keys fill the second label line.
                            jmLine2 = "x1000";
                            break;
                        case "0110":
                            imgSkala.Source = new BitmapImage(new System.Uri("/VALNEBEX;component/Images/skala0110.png", UriKind.RelativeOrAbsolute));
                            minValue = 0;
                            maxValue = 270;
                            jmLine1 = parameter.Unit;
                            jmLine2 = "";
                            break;
                        case "0133":
                        case "010B":
                            imgSkala.Source = new BitmapImage(new System.Uri("/VALNEBEX;component/Images/skala0133.png", UriKind.RelativeOrAbsolute));
                            minValue = 0;
                            maxValue = 270;
                            jmLine1 = parameter.Unit;
                            jmLine2 = "";
                            break;
                        case "0142":
                            imgSkala.Source = new BitmapImage(new System.Uri("/VALNEBEX;component/Images/skala0142.png", UriKind.RelativeOrAbsolute));
                            minValue = 0;
                            maxValue = 270;
                            jmLine1 = parameter.Unit;
                            jmLine2 = "";
                            break;
                        case "016F":
                            imgSkala.Source = new BitmapImage(new System.Uri("/VALNEBEX;component/Images/skala016F.png", UriKind.RelativeOrAbsolute));
                            minValue = 0;
                            maxValue = 270;
                            jmLine1 = parameter.Unit;
                            jmLine2 = "";
                            break;
                        case "0105":
                        case "010F":
                        case "0146":
                            imgSkala.Source = new BitmapImage(new System.Uri("/VALNEBEX;component/Images/skalaTemp.png", UriKind.RelativeOrAbsolute));
                            minValue = 0;
                            maxValue = 270;
                            jmLine1 = parameter.Unit;
                            jmLine2 = "";
                            break;
                        case "0104":
                        case "0111":
                            imgSkala.Source = new BitmapImage(new System.Uri("/VALNEBEX;component/Images/skalaPerc.png", UriKind.RelativeOrAbsolute));
                            minValue = 0;
                            // These two keys use a display range of 0 to 225 instead of 270.
                            maxValue = 225;
                            jmLine1 = parameter.Unit;
                            jmLine2 = "";
                            break;
                        default:
                            imgSkala.Source = new BitmapImage(new System.Uri("/VALNEBEX;component/Images/skala.png", UriKind.RelativeOrAbsolute));
                            minValue = 0;
                            maxValue = 270;
                            jmLine1 = "";
                            jmLine2 = "";
                            break;
                    }
                    this.ToolTip = _parameter.Description;
                }
            }
        }

        private string _jmLine1;
        public string jmLine1
        {
            get
            {
                return _jmLine1;
            }
            set
            {
                _jmLine1 = value;
                OnPropertyChanged("jmLine1");
            }
        }

        private string _jmLine2;
        public string jmLine2
        {
            get
            {
                return _jmLine2;
            }
            set
            {
                _jmLine2 = value;
                OnPropertyChanged("jmLine2");
            }
        }

        private string _shortName;
        public string shortName
        {
            get
            {
                return _shortName;
            }
            set
            {
                _shortName = value;
                OnPropertyChanged("shortName");
            }
        }

        /// <summary>
        /// With no parameter, Value is reset to offset, which returns the gauge to its resting
        /// angle.
        /// </summary>
        public void UpdateValue()
        {
            if (parameter == null)
            {
                Value = offset;
                return;
            }

            double newVal = 0;

            try
            {
                // Commas become dots and the text is parsed with the invariant culture, so "12,5"
                // and "12.5" both give 12.5. Unparsable text leaves newVal at 0, and 0 is then
                // clamped like any other reading.
                newVal = Convert.ToDouble(parameter.Value.Replace(",", "."), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {

            }

            // Clamping to the parameter's range keeps the mapped result inside minValue to
            // maxValue.
            if (newVal > parameter.MaxValue)
                newVal = parameter.MaxValue;
            if (newVal < parameter.MinValue)
                newVal = parameter.MinValue;

            // Linear mapping example: with a parameter range of 0 to 100, a display range of 0 to
            // 270 and a reading of 50, newVal = 50*270/100 = 135, and Value = 135 + (-135) = 0.
            newVal= ((newVal - parameter.MinValue)*(maxValue-minValue)/(parameter.MaxValue-parameter.MinValue));

            Value = newVal + offset;

        }
    }
}
