/*
 * A phone calculator page: keypad buttons insert text at a tracked cursor in the display text box,
 * and after each edit the text is compiled and executed by an Interpreter, with the result shown
 * four decimals at most. While the text box is unfocused, a timer blinks a separate caret element
 * that SetCursor places over the character position. The display text, cursor, memory value and
 * visible keypad panel are written to the phone application state and read back when the app
 * returns from tombstoning. Nested IFunction classes implement constants and functions as
 * operations on a stack of doubles; the trigonometric ones read the static Interpreter.Degrees
 * flag. CompiledExpression and Operator are the shared interpreter types declared at the end.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Collections.Generic;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using System.IO;
using System.Threading;
using System.Globalization;

namespace Calculator
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Multiplier from radians to degrees, about 57.2958; 180 / Math.PI is a double division
        /// because Math.PI is a double.
        /// </summary>
        const double deg = 180 / Math.PI;
        /// <summary>
        /// Multiplier from degrees to radians, about 0.01745; 30 * rad is about 0.5236.
        /// </summary>
        const double rad = Math.PI / 180;

        /// <summary>
        /// Built in the constructor with the culture's decimal separator; every named constant and
        /// function is registered on it there.
        /// </summary>
        Interpreter interpreter;
        /// <summary>
        /// Backing field for the cursor property: the character index in display.Text where the
        /// keypad inserts. A value of -1 makes dtTick skip blinking.
        /// </summary>
        int cs; //cursor
        /// <summary>
        /// Blink phase flag. SetCursor sets it to true, so the caret stays visible for two timer
        /// ticks after each move.
        /// </summary>
        bool cursorVisible;
        /// <summary>
        /// Fires every 250 ms to blink the caret. It is stopped while a text box has focus, because
        /// the text box then shows its own caret.
        /// </summary>
        DispatcherTimer dt;
        /// <summary>
        /// True while the display or the result text box holds focus. Keypad handlers and SetCursor
        /// check it to decide between the native caret and the custom caret.
        /// </summary>
        bool _focus;
        /// <summary>
        /// Value of the memory key. It holds only what Button_Click_1 parsed from the result text,
        /// so it is already rounded to four decimals.
        /// </summary>
        double _memory;

        /// <summary>
        /// Each assignment is also written to the application state under the key "cursor". Restore
        /// reads the key "Cursor", which SetCursor writes.
        /// </summary>
        private int cursor
        {
            get
            {
                return cs;
            }
            set
            {
                cs = value;
                Microsoft.Phone.Shell.PhoneApplicationService.Current.State["cursor"] = cs;
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The page is navigated to again when it comes back from the settings page, so the
            // angle mode is refreshed here as well as in the constructor.
            Interpreter.Degrees = App.Settings.AreDegreesEnabled;
        }

        /// <summary>
        /// Sets up the interpreter and the separator button, registers the default names, restores
        /// tombstoned state, starts the caret timer and shows the result of the restored text.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            // Determine what is the exact character associated with the decimal separator
            var lang = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            // A new CultureInfo is built from the current culture's name. Only the first character
            // of its decimal separator goes to the interpreter, for example '.' for en-US or ','
            // for fr-FR.
            var region = new System.Globalization.CultureInfo(lang);

            var decimalSeparator = region.NumberFormat.NumberDecimalSeparator[0];

            interpreter = new Interpreter(decimalSeparator);
            // The separator key shows and inserts the same string, because ClickedButton inserts a
            // button's Tag. Typed input then matches what the interpreter was given.
            button27.Content = region.NumberFormat.NumberDecimalSeparator;
            button27.Tag = region.NumberFormat.NumberDecimalSeparator;

            #region Default symbols and functions

            // Numeric constants are registered with a double and a name: pi, e, standard gravity
            // in m/s² and the speed of light in m/s.
            interpreter.Add(Math.PI, "pi");
            interpreter.Add(Math.E, "e");
            interpreter.Add(9.80665, "g");
            interpreter.Add(299792458, "c");

            // Functions are registered as IFunction instances. Each one pops its arguments from
            // the evaluation stack and pushes one result.
            interpreter.Add(new Abs(), "abs");
            interpreter.Add(new Int(), "int");

            interpreter.Add(new Sin(), "sin");
            interpreter.Add(new Cos(), "cos");
            interpreter.Add(new Tan(), "tan");
            interpreter.Add(new Cot(), "cot");
            interpreter.Add(new ASin(), "asin");
            interpreter.Add(new ACos(), "acos");
            interpreter.Add(new ATan(), "atan");
            interpreter.Add(new ACot(), "acot");

            interpreter.Add(new SinH(), "sinh");
            interpreter.Add(new CosH(), "cosh");
            interpreter.Add(new TanH(), "tanh");
            interpreter.Add(new CotH(), "coth");
            interpreter.Add(new ASinH(), "asinh");
            interpreter.Add(new ACosH(), "acosh");
            interpreter.Add(new ATanH(), "atanh");
            interpreter.Add(new ACotH(), "acoth");

            interpreter.Add(new Log(), "log");
            interpreter.Add(new Ln(), "ln");
            interpreter.Add(new Fact(), "fact");
            interpreter.Add(new Sqrt(), "sqrt");
            interpreter.Add(new Deg(), "deg");
            interpreter.Add(new Rad(), "rad");
            interpreter.Add(new Pow(), "pow");
            interpreter.Add(new Mod(), "mod");
            interpreter.Add(new Root(), "root");
            interpreter.Add(new Exp(), "exp");
            interpreter.Add(new Ceil(), "ceil");
            interpreter.Add(new Floor(), "floor");
            interpreter.Add(new Round(), "round");

            #endregion
            // The static flag is read by Sin, Cos, Tan, Cot and their inverses, so it must be set
            // before any expression is evaluated.
            Interpreter.Degrees = App.Settings.AreDegreesEnabled;

            // Restore after tombstone
            if (App.WasTombstoned)
            {
                var state = Microsoft.Phone.Shell.PhoneApplicationService.Current.State;

                // The memory key is enabled only when a stored value exists, so Button_Click does
                // not insert a value that was never stored.
                if (state.ContainsKey("Memory"))
                {
                    _memory = (double)state["Memory"];
                    memory.IsEnabled = true;
                }

                if (state.ContainsKey("display"))
                    display.Text = (string)(state["display"]);
                
                // SetCursor saves the position under this key. The assignment goes through the
                // property setter, which also saves it under "cursor".
                if(state.ContainsKey("Cursor"))
                    cursor = (int)state["Cursor"];

                // A stored -1 or a missing key could leave the cursor negative. It is clamped to 0
                // so that Insert and Select in later calls get a valid index.
                if (cursor < 0)
                    cursor = 0;

                // Keep state of pannels
                if (state.ContainsKey("display"))
                {
                    // Panel indices 0, 1 and 2 mean Basic, Functions and Trigonometry. Calling the
                    // app bar handlers shows that panel and writes the same index back.
                    if (state.ContainsKey("Visibility"))
                    {
                        if ((int)state["Visibility"] == 0)
                            ApplicationBarIconButton_Click(this, EventArgs.Empty);
                        else if ((int)state["Visibility"] == 1)
                            ApplicationBarIconButton_Click_1(this, EventArgs.Empty);
                        else if ((int)state["Visibility"] == 2)
                            ApplicationBarIconButton_Click_2(this, EventArgs.Empty);
                    }
                    else
                        state["Visibility"] = 0;
                    
                }
            }
            // Else: new start
            else
            {
                // On a fresh start the Basic panel index is recorded, so a later tombstone
                // restores Basic unless the user switches panels.
                Microsoft.Phone.Shell.PhoneApplicationService.Current.State["Visibility"] = 0;
            }

            // With 250 ms ticks and a visibility change only on every second tick, the caret
            // changes state about every 500 ms.
            dt = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 0, 250) };
            dt.Tick += new EventHandler(dtTick);
            dt.Start();

            // The caret can only be placed once layout has run, because GetRectFromCharacterIndex
            // needs a measured text box. SetCursor is therefore deferred to Loaded.
            Loaded += MainPage_Loaded;    

            // Fills the result for restored text right away. For an empty display the result
            // depends on what the interpreter does with empty input.
            EvaluateExpression();

            PlaySound(true); // Load audio system after startup (so that the other apps don't stop their music, background sounds...)

            // Passes true under the light theme, so the black image is used, and false under the
            // dark theme.
            SetBS((Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"] != Visibility.Visible);
        }

        /// <summary>
        /// Positions the caret over the restored cursor index after the first layout.
        /// </summary>
        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            SetCursor(cursor);
        }


        /// <summary>
        /// Inverse hyperbolic sine, ln(x + √(x² + 1)), computed on |x| and given the sign
        /// afterwards. For example, 1 gives about 0.8814 and -1 gives about -0.8814.
        /// </summary>
        public static double Asinh(double xx)
        {
            // Zero is returned as given, so -0 keeps its sign.
            if (xx == 0) return xx;
            int sign;
            double x;
            if (xx < 0) { sign = -1; x = -xx; } else { sign = 1; x = xx; }
            return sign * Math.Log(x + Math.Sqrt(x * x + 1));
        }

        /// <summary>
        /// Inverse hyperbolic cosine, ln(x + √(x² − 1)), defined only for x ≥ 1. For example, 1
        /// gives 0 and 2 gives about 1.3170.
        /// </summary>
        public static double Acosh(double x)
        {
            // The exception reaches EvaluateExpression's catch, so the user sees "error".
            if (x < 1.0) throw new ArithmeticException("range exception");
            return Math.Log(x + Math.Sqrt(x * x - 1));
        }

        /// <summary>
        /// Inverse hyperbolic tangent, ½·ln((1+x)/(1−x)). For example, 0.5 gives about 0.5493. At
        /// exactly 1 the division gives infinity instead of throwing.
        /// </summary>
        public static double Atanh(double x)
        {
            if (x > 1.0 || x < -1.0) throw new ArithmeticException("range exception");
            return 0.5 * Math.Log((1 + x) / (1 - x));
        }

              
        

        #region Events & Functions

        /// <summary>
        /// Compiles and executes either the given text or the current display text. Every failure,
        /// whether while parsing or inside a function, is turned into the text "error".
        /// </summary>
        void EvaluateExpression(string text = null)
        {
            try
            {
                CompiledExpression exp = interpreter.Compile((text == null) ? GetInput() : text);
                // The "0.####" format keeps up to four decimals and drops trailing zeros:
                // 3.14159265 gives "3.1416" and 2.5 gives "2.5". It uses the current culture, so
                // the separator matches the keypad.
                result.Text = (interpreter.Execute(exp)).ToString("0.####");
            }
            catch
            {
                result.Text = "error";
            }
        }

        /// <summary>
        /// Alternates between two tick kinds. A tick that finds cursorVisible false toggles the
        /// caret and sets the flag, and the next tick only clears it. The caret therefore changes
        /// on every second tick.
        /// </summary>
        void dtTick(object sender, EventArgs e)
        {
            // A cursor of -1 means no caret position, so blinking is skipped.
            if (cursor == -1) return;

            if (cursorVisible == false)
            {
                caret.Visibility = caret.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                caret.UpdateLayout();
                StringBuilder builder = new StringBuilder(display.Text);
                display.Text = builder.ToString();
                cursorVisible = true;
            }
            else
            {
                StringBuilder builder = new StringBuilder(display.Text);
                display.Text = builder.ToString();
                cursorVisible = false;
            }
        }

        string GetInput()
        {
            return display.Text;
        }

        void RemoveCursor()
        {
        }

        /// <summary>
        /// Sets the backspace button's background image: BS.png when white is false and BSBlack.png
        /// when white is true.
        /// </summary>
        void SetBS(bool white)
        {
            // Background image
            ImageBrush imgbkgd = new ImageBrush();
            if (white == false)
            {
                imgbkgd.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Calculator;component/BS.png", UriKind.Relative));
            }
            else
            {
                imgbkgd.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Calculator;component/BSBlack.png", UriKind.Relative));
            }
            // Make buttons with these backgrounds
            button37.Background = imgbkgd;
        }

        /// <summary>
        /// The single place that moves the caret. It stores the index, moves the text box selection
        /// there and, when no text box has focus, draws and re-times the custom caret.
        /// </summary>
        void SetCursor(int newPosition)
        {
            // Restarts the blink phase, so the caret is shown right after a move instead of
            // possibly being hidden.
            cursorVisible = true;
            cursor = newPosition;
            
            Microsoft.Phone.Shell.PhoneApplicationService.Current.State["Cursor"] = cursor;

            // A zero-length selection at the cursor index, so the native caret lands at the same
            // place when the text box gets focus.
            display.Select(cursor, 0);

            if (_focus == false)
            {
                caret.Visibility = Visibility.Visible;
                dt.Stop();
                // Restarting the timer resets its 250 ms interval, so the first blink after a move
                // comes a full cycle later.
                dt.Start();

                Rect r = new Rect(0, 0, 0, 0);
                try
                {
                    // The call can throw, for example before layout has run. The exception is
                    // swallowed and the caret then stays at the zero rect, the top-left corner.
                    r = display.GetRectFromCharacterIndex(cursor);
                }
                catch { }
                caret.Margin = new Thickness(r.Left, r.Top, 0, 0);
            }
        }

        /// <summary>
        /// Moves the cursor one character right, stopping at the end of the text. For example, with
        /// 5 characters and the cursor at 5 it stays at 5.
        /// </summary>
        private void buttonRight_Click(object sender, RoutedEventArgs e)
        {
            // Takes focus away from a focused text box, so its LostFocus handler runs and the
            // custom caret takes over again.
            if (_focus)
                Focus();

            Vibrate();

            int tmp = cursor;
            RemoveCursor();
            cursor = Math.Min(display.Text.Length, tmp + 1);
            SetCursor(cursor);
        }

        private void buttonLeft_Click(object sender, RoutedEventArgs e)
        {
            if (_focus)
                Focus();

            Vibrate();

            int tmp = cursor;
            RemoveCursor();
            // Moves one character left, stopping at 0.
            cursor = Math.Max(0, tmp - 1);
            SetCursor(cursor);
        }

        private void display_TextInputStart(object sender, TextCompositionEventArgs e)
        {
            RemoveCursor();
        }

        /// <summary>
        /// Takes the caret position the user chose in the native text box as the new cursor,
        /// resumes blinking and re-evaluates any typed edits.
        /// </summary>
        private void display_LostFocus(object sender, RoutedEventArgs e)
        {
            _focus = false;

            SetCursor(display.SelectionStart);
            dt.Start();
            EvaluateExpression();
        }

        /// <summary>
        /// Hands the caret over to the text box: blinking stops and the custom caret is hidden.
        /// SelectionStart is set to the saved cursor so typing continues where the keypad left off.
        /// </summary>
        private void display_GotFocus(object sender, RoutedEventArgs e)
        {
            _focus = true;

            int tmp = cursor;

            dt.Stop();
            caret.Visibility = Visibility.Collapsed;
            caret.UpdateLayout();
            RemoveCursor();
            display.SelectionStart = tmp;
        }

        /// <summary>
        /// Handles every keypad button that inserts text: it reads the button's Tag, adds implicit
        /// multiplication when needed, inserts the text and leaves the cursor at the 'x' marker if
        /// there is one.
        /// </summary>
        private void ClickedButton(object sender, RoutedEventArgs e)
        {
            if (_focus)
                Focus();

            Vibrate();

            int tmp = cursor;
            RemoveCursor();
            string txt = (string)((Button)sender).Tag;

            // A name inserted right after a digit, a letter or ')' gets a leading '*'. For
            // example, "2" followed by a Tag starting with "sqrt" inserts "*sqrt", giving 2*sqrt.
            // The check tmp - 1 >= 0 keeps the index in range at the start of the text.
            if (char.IsLetter(txt[0]) && tmp - 1 >= 0)
            {
                if (display.Text[tmp - 1] == ')' || char.IsLetterOrDigit(display.Text[tmp - 1]))
                    txt = '*' + txt;
            }

            string data;
            // The last 'x' in the Tag marks where the cursor should end up. For example, "sqrt(x)"
            // splits into data "sqrt(" and the rest ")". A Tag without an 'x' is inserted whole.
            int xIdx = txt.LastIndexOf("x");

            if (xIdx == -1)
            {
                data = txt;
                txt = "";
            }
            else
            {
                data = txt.Substring(0, xIdx);
                txt = txt.Substring(xIdx + 1, txt.Length - xIdx - 1);
            }


            // The part before the marker is inserted first and the cursor moved past it. The
            // remainder is then inserted at the new cursor, so the cursor sits between the two
            // parts: "sqrt(|)".
            display.Text = display.Text.Insert(cursor, data);
            SetCursor(cursor + data.Length);
            display.Text = display.Text.Insert(cursor, txt);

            EvaluateExpression();

            // Tap on something from Functions or Trigo: Return to previous Basic screen
            if (App.Settings.IsAutoReturnEnabled == true)
            {
                // With auto-return enabled, any insertion from the Functions or Trigonometry panel
                // switches back to the Basic panel and records index 0.
                if (Basic.Visibility != Visibility.Visible)
                {
                    Microsoft.Phone.Shell.PhoneApplicationService.Current.State["Visibility"] = 0;
                    ApplicationBarIconButton_Click(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Clears the whole display, puts the cursor at 0 and re-evaluates the empty text.
        /// </summary>
        private void button34_Click(object sender, RoutedEventArgs e)
        {
            // Delete all
            if (_focus)
                 Focus();

            Vibrate();

            display.Text = "";
            SetCursor(0);

            EvaluateExpression();
        }

        /// <summary>
        /// Deletes the character before the cursor. While pressed, the button shows the opposite
        /// background image and the contrast brush, and button37_LostMouseCapture sets both back.
        /// </summary>
        private void button37_Click(object sender, RoutedEventArgs e)
        {
            SetBS((Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"] == Visibility.Visible);
            backup.Background = (Brush)Application.Current.Resources["PhoneContrastBackgroundBrush"]; 
            // Delete
            if (_focus)
                Focus();

            Vibrate();

            // At cursor 0 there is nothing before the cursor, so nothing is removed and the result
            // is not re-evaluated.
            if (cursor > 0)
            {
                display.Text = display.Text.Remove(cursor - 1, 1);
                SetCursor(cursor - 1);

                EvaluateExpression();
            }
        }

        /// <summary>
        /// Runs for every change, including keypad insertions, so the saved display text always
        /// matches the screen.
        /// </summary>
        private void display_TextChanged(object sender, TextChangedEventArgs e)
        {
            // After tombstone, save state of textbox
            Microsoft.Phone.Shell.PhoneApplicationService.Current.State["display"] = GetInput();
        }

        /// <summary>
        /// Key feedback, run by the keypad handlers: a 35 ms vibration and the key sound, each only
        /// when enabled in the settings.
        /// </summary>
        void Vibrate()
        {
            // Vibrate on tap
            if (App.Settings.AreVibrationsEnabled)
            {
                Microsoft.Devices.VibrateController controller = Microsoft.Devices.VibrateController.Default;
                controller.Start(TimeSpan.FromMilliseconds(35));
            }
            // Play keypress audio sample 
            if (App.Settings.AreSoundsEnabled)
                PlaySound();
        }

        #endregion

        #region Sound

        /// <summary>
        /// Loads the key sound from the app package on every call. With fake set to true the audio
        /// system is initialised without playing anything.
        /// </summary>
        static public void PlaySound(bool fake = false)
        {
            string soundName = "KeypressStandard.wav";
            using (Stream stream = TitleContainer.OpenStream(soundName))
            {
                SoundEffect effect = SoundEffect.FromStream(stream);
                // XNA audio needs FrameworkDispatcher.Update to be pumped when used outside an XNA
                // game loop. Without it, playing a sound can fail.
                FrameworkDispatcher.Update();
                if (!fake)
                    effect.Play();
            }
        }

        #endregion

        #region Functions implementations

        /// <summary>
        /// Shows the Basic panel, hides the other two and records index 0 for tombstone restore.
        /// </summary>
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            Basic.Visibility = Visibility.Visible;
            Functions.Visibility = Trigonometry.Visibility = Visibility.Collapsed;
            Microsoft.Phone.Shell.PhoneApplicationService.Current.State["Visibility"] = 0;
        }

        /// <summary>
        /// Shows the Functions panel and records index 1.
        /// </summary>
        private void ApplicationBarIconButton_Click_1(object sender, EventArgs e)
        {
            Functions.Visibility = Visibility.Visible;
            Trigonometry.Visibility = Basic.Visibility = Visibility.Collapsed;

            Microsoft.Phone.Shell.PhoneApplicationService.Current.State["Visibility"] = 1;
        }

        /// <summary>
        /// Shows the Trigonometry panel and records index 2.
        /// </summary>
        private void ApplicationBarIconButton_Click_2(object sender, EventArgs e)
        {
            Trigonometry.Visibility = Visibility.Visible; 
            Functions.Visibility = Basic.Visibility = Visibility.Collapsed;
            Microsoft.Phone.Shell.PhoneApplicationService.Current.State["Visibility"] = 2;
        }




        /// <summary>
        /// Opens the settings page. On the way back, OnNavigatedTo re-reads the degrees setting.
        /// </summary>
        private void ApplicationBarIconButton_Click_3(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/ChangeSettings.xaml", UriKind.Relative));
        }


        private void OnFlick(object sender, Microsoft.Phone.Controls.FlickGestureEventArgs e)
        {
        }


        #endregion

        

        /// <summary>
        /// Inserts the memory value as text at the cursor. The current culture formats it, so the
        /// separator matches the keypad.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Insert
            string data = _memory.ToString();
            display.Text = display.Text.Insert(cursor, data);
            SetCursor(cursor + data.Length);
            
            EvaluateExpression();
            Vibrate();
        }

        /// <summary>
        /// Stores the displayed result in memory. Because the result is formatted to four decimals,
        /// 1/3 is stored as 0.3333.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Store
            try
            {
                // "error" and empty text fail to parse and are caught, so memory keeps its
                // previous value.
                _memory = double.Parse(result.Text);
                memory.IsEnabled = true;
                Microsoft.Phone.Shell.PhoneApplicationService.Current.State["Memory"] = _memory;
            }
            catch { } // If empty or error: nothing happens 

            EvaluateExpression();
            Vibrate();
        }





        private void button37_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        { 
            
        }

        private void button37_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void button37_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs when the delete button releases the pointer. It brings back the theme's normal
        /// background image and the accent brush that button37_Click replaced.
        /// </summary>
        private void button37_LostMouseCapture(object sender, MouseEventArgs e)
        {
            SetBS((Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"] != Visibility.Visible);
            backup.Background = (Brush)Application.Current.Resources["PhoneAccentBrush"]; 
        }

        /// <summary>
        /// Same handover as display_GotFocus: while the result box is focused, the custom caret is
        /// hidden and does not blink.
        /// </summary>
        private void result_GotFocus(object sender, RoutedEventArgs e)
        {
            _focus = true;
            dt.Stop();
            caret.Visibility = Visibility.Collapsed;
            caret.UpdateLayout();
            RemoveCursor();
        }

        /// <summary>
        /// Moves the cursor to the display's selection start, which still holds the last position
        /// SetCursor or the user set, and resumes blinking.
        /// </summary>
        private void result_LostFocus(object sender, RoutedEventArgs e)
        {
            _focus = false;

            SetCursor(display.SelectionStart);
            dt.Start();
            EvaluateExpression();
        }

        /// <summary>
        /// Re-evaluates after every hardware or on-screen key typed straight into the display.
        /// </summary>
        private void display_KeyUp(object sender, KeyEventArgs e)
        {
            EvaluateExpression();
        }

        #region Classes implementations
        /// <summary>
        /// Pushes π without popping, so it takes no arguments.
        /// </summary>
        private class PI : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(Math.PI);
            }
        }

        private class E : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(Math.E);
            }
        }

        private class Abs : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(Math.Abs(stack.Pop()));
            }
        }

        /// <summary>
        /// In degrees mode the popped angle is converted to radians first: 30 becomes about 0.5236,
        /// and its sine is 0.5.
        /// </summary>
        private class Sin : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                double tmp;
                if (Interpreter.Degrees)
                    tmp = stack.Pop() * rad;
                else
                    tmp = stack.Pop();
                
                stack.Push(Math.Sin(tmp));
            }
        }

        private class Cos : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                double tmp;
                if (Interpreter.Degrees)
                    tmp = stack.Pop() * rad;
                else
                    tmp = stack.Pop();
                stack.Push(Math.Cos(tmp));
            }
        }

        private class Tan : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                double tmp;
                if (Interpreter.Degrees)
                    tmp = stack.Pop() * rad;
                else
                    tmp = stack.Pop();
                stack.Push(Math.Tan(tmp));
            }
        }

        private class Cot : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                double tmp;
                if (Interpreter.Degrees)
                    tmp = stack.Pop() * rad;
                else
                    tmp = stack.Pop();
                // The cotangent is 1/tan. At an angle of 0, tan is 0 and the result is positive
                // infinity, not an exception.
                stack.Push(1 / Math.Tan(tmp));
            }
        }

        /// <summary>
        /// Math.Asin returns radians, which are multiplied by deg in degrees mode: 0.5 gives 30.
        /// Inputs outside [-1, 1] give NaN.
        /// </summary>
        private class ASin : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push((Interpreter.Degrees ? deg : 1) * Math.Asin(stack.Pop()));
            }
        }

        private class ACos : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push((Interpreter.Degrees ? deg : 1) * Math.Acos(stack.Pop()));
            }
        }

        private class ATan : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push((Interpreter.Degrees ? deg : 1) * Math.Atan(stack.Pop()));
            }
        }

        private class ACot : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                // The arccotangent is computed as atan(1/x), so results lie in (-90°, 90°]. 1
                // gives 45 and 0 gives atan(+∞), which is 90.
                stack.Push((Interpreter.Degrees ? deg : 1) * Math.Atan(1 / stack.Pop()));
            }
        }

        private class SinH : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(Math.Sinh(stack.Pop()));
            }
        }

        private class CosH : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(Math.Cosh(stack.Pop()));
            }
        }

        private class TanH : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(Math.Tanh(stack.Pop()));
            }
        }

        /// <summary>
        /// Hyperbolic functions ignore the degrees setting. At 0, tanh is 0 and this gives positive
        /// infinity.
        /// </summary>
        private class CotH : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(1 / Math.Tanh(stack.Pop()));
            }
        }

        private class ASinH : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(MainPage.Asinh(stack.Pop()));
            }
        }

        /// <summary>
        /// Acosh throws for inputs below 1, and the caller shows that as "error".
        /// </summary>
        private class ACosH : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(MainPage.Acosh(stack.Pop()));
            }
        }

        /// <summary>
        /// Atanh throws for |x| &gt; 1.
        /// </summary>
        private class ATanH : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(MainPage.Atanh(stack.Pop()));
            }
        }

        private class ACotH : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                // The hyperbolic arccotangent is computed as atanh(1/x). Any |x| < 1, including 0
                // (1/0 is infinity), goes past the range check and ends in "error".
                stack.Push(MainPage.Atanh(1 / stack.Pop()));
            }
        }

        private class Int : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                // Truncates toward zero: -2.7 gives -2, where floor gives -3.
                stack.Push(Math.Truncate(stack.Pop()));
            }
        }

        private class Ln : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(Math.Log(stack.Pop()));
            }
        }

        /// <summary>
        /// Logarithm to a given base. The value is on top of the stack and the base below it: x = 8
        /// with base 2 gives 3.
        /// </summary>
        private class Log : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                double x = stack.Pop();
                double newBase = stack.Pop();
                stack.Push(Math.Log(x, newBase));
            }
        }

        private class Sqrt : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(Math.Sqrt(stack.Pop()));    
            }
        }

        /// <summary>
        /// Converts regardless of the degrees setting: π gives 180.
        /// </summary>
        private class Deg : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(stack.Pop() * 180 / Math.PI);
            }
        }

        private class Rad : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(stack.Pop() * Math.PI / 180);
            }
        }

        /// <summary>
        /// Factorial by repeated multiplication in a double. 5 gives 120 and 0 gives 1, because the
        /// loop does not run. Negative or fractional input throws and shows "error".
        /// </summary>
        private class Fact : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                double x = stack.Pop();
                // Comparing x with its int cast tells whole numbers apart: 2.5 casts to 2, which
                // differs, so it throws.
                int xAsInt = (int)x;

                if (x < 0 || x != xAsInt)
                    throw new ArgumentException();

                double result = 1;

                // Beyond 170! the product exceeds the double range and becomes positive infinity.
                for (int i = 1; i <= x; i++)
                    result *= i;

                stack.Push(result);
            }
        }

        private class Pow : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                // The top of the stack is the exponent and the value below it is the base.
                double exp = stack.Pop();
                double b = stack.Pop();
                stack.Push(Math.Pow(b, exp));
            }
        }

        private class Mod : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                // The divisor is on top of the stack. C# % on doubles keeps the dividend's sign:
                // -7 mod 3 gives -1, and a divisor of 0 gives NaN.
                double y = stack.Pop();
                double x = stack.Pop();
                stack.Push(x % y);
            }
        }

        private class Root : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                // Computes x to the power 1/n, with n below x on the stack: x = 8 and n = 3 give
                // 2.
                double x = stack.Pop();
                double n = stack.Pop();
                
                // A negative x with a fractional exponent gives NaN from Math.Pow, so the cube
                // root of -8 is NaN, not -2.
                stack.Push(Math.Pow(x, 1/n));
            }
        }

        private class Exp : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(Math.Exp(stack.Pop()));
            }
        }

        private class Ceil : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(Math.Ceiling(stack.Pop()));
            }
        }

        private class Floor : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(Math.Floor(stack.Pop()));
            }
        }

        private class Round : IFunction
        {
            public void Compute(ref Stack<double> stack)
            {
                stack.Push(Math.Round(stack.Pop()));
            }
        }
        #endregion
    }

    #region Interpreter Engine

    /// <summary>
    /// The pair of arrays returned by Interpreter.Compile and passed back to Interpreter.Execute.
    /// The constructor stores the given array references without copying them.
    /// </summary>
    class CompiledExpression
    {
        public int[] instructionStream;
        public double[] dataStream;
        
        public CompiledExpression(int[] instructionStream, double[] dataStream)
        {
            this.instructionStream = instructionStream;
            this.dataStream = dataStream;
        }
    };

    /// <summary>
    /// Base for operators: an IFunction that also carries a precedence level and an associativity
    /// flag for the interpreter to use.
    /// </summary>
    abstract class Operator : IFunction
    {
        /// <summary>
        /// Precedence level given by the concrete operator's constructor.
        /// </summary>
        public int priority; //different priority-levels
        public bool isLeftToRightAssociative;

        public Operator(int priority, bool isLeftToRightAssociative)
        {
            this.priority = priority;
            this.isLeftToRightAssociative = isLeftToRightAssociative;
        }

        //execute, something like x = pop(),y = pop(), push(x+y)
        public abstract void Compute(ref Stack<double> stack);
    };
#endregion
}
