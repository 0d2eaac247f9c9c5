/*
 * Runs a startup display built from sixteen images and two storyboards, one for pulsing and one
 * for loading. Changes to the ImageIndex dependency property swap the displayed image. When the
 * load animation completes, the control shows the last image if the start window reports trouble
 * codes, then asks that window to set its buttons to the Connect state. startWindow must therefore
 * be set before the load animation finishes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace VALNEBEX.UI
{
    public partial class StartupAnimation : UserControl, INotifyPropertyChanged
    {
        Storyboard pulseSb;
        DoubleAnimation pulseAn;

        Storyboard loadSb;
        DoubleAnimation loadAn;

        #region public Forms.StartWindow startWindow{get;set;}
        public Forms.StartWindow startWindow { get; set; }

        #endregion

        public StartupAnimation()
        {
            InitializeComponent();

            // Each animation is looked up as a resource and attached to its storyboard here, so
            // the start and stop methods only need to call Begin or Stop.
            pulseSb = (Storyboard)this.TryFindResource("pulseSb");
            pulseAn = (DoubleAnimation)this.TryFindResource("pulseAn");
            pulseSb.Children.Add(pulseAn);

            loadSb = (Storyboard)this.TryFindResource("loadSb");
            loadAn = (DoubleAnimation)this.TryFindResource("loadAn");
            loadAn.Completed += new EventHandler(loadAn_Completed);
            loadSb.Children.Add(loadAn);

            // Index i maps to file number i+1 with two digits, so index 0 is pb01.png and index 15
            // is pb16.png.
            imageSources = new String[16];

            for(int i=0; i<imageSources.Length;i++)
            {
                imageSources[i] =  String.Format("/VALNEBEX;component/Images/pb{0:00}.png", i + 1);
            }

            // reset reads imageSources, so it has to run after the array is filled.
            reset();
                       
            // The DataContext points at the control itself, so the XAML bindings resolve against
            // its own properties.
            this.DataContext = this;
        }

        /// <summary>
        /// imageSources[15] (pb16) replaces the image only when trouble codes exist. The buttons
        /// are set to Connect in either case.
        /// </summary>
        void loadAn_Completed(object sender, EventArgs e)
        {

            if (startWindow.hasDTCCodes())
            {
                ImgInfo.Source = new BitmapImage(new Uri(imageSources[0x0F], UriKind.RelativeOrAbsolute));
            }

            startWindow.setButtonsState("Connect");
            
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
    
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        public void startPulse()
        {
            pulseSb.Begin();
        }

        public void stopPulse()
        {
            pulseSb.Stop();
        }

        public void startLoad()
        {
            loadSb.Begin();
        }

        public void stopLoad()
        {
            loadSb.Stop();
        }
      
        /// <summary>
        /// The ImageIndex callback fires only when the whole-number index changes, so resetting
        /// from 0 would load nothing. The first image is therefore also assigned directly.
        /// </summary>
        public void reset()
        {
            ImageIndex = 0;

            ImgInfo.Source = new BitmapImage(new Uri(imageSources[0x00], UriKind.RelativeOrAbsolute));
           
        }

       #region public static readonly DependencyProperty ImageIndexProperty
        public static readonly DependencyProperty ImageIndexProperty = DependencyProperty.Register
            (
                "ImageIndex",
                typeof(double),
                typeof(StartupAnimation),
                new PropertyMetadata(0.0, new PropertyChangedCallback(ImageIndexChangedCallBack))
            );

        public double ImageIndex
        {
            get 
            { 
                return (double)GetValue(ImageIndexProperty); 
             }

            set 
            {
                SetValue(ImageIndexProperty, value);
            }
        }
        #endregion
        private String[] imageSources;

        /// <summary>
        /// Only the whole-number part of the index counts: 3.2 and 3.9 both truncate to 3 and load
        /// nothing new, while a move from 3.9 to 4.1 loads imageSources[4] (pb05). The index must
        /// stay within 0-15, the bounds of imageSources.
        /// </summary>
        private static void ImageIndexChangedCallBack(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            StartupAnimation view = (StartupAnimation)property;

            int index1 = (int)(double)args.OldValue;
            int index2 = (int)(double)args.NewValue;

            if (index1 != index2)
            {
                view.ImgInfo.Source = new BitmapImage(new Uri(view.imageSources[(int)view.ImageIndex], UriKind.RelativeOrAbsolute));
                
            }
        }
    }
}
