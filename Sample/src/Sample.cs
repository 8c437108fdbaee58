/*
 * Small classes that each expose a fixed or caller-supplied value. The values are shown in a WPF
 * message box, held in static or instance fields and properties, formatted into text, escaped into
 * a one-field JSON string, or filled into an array, list or dictionary. Sample010 only reads the
 * text and json of a SampleEx built beforehand. The static texts of Sample003 and Sample005 are
 * the only values shared across instances.
 */
using System;
using System.Windows;

namespace Sample
{
    public class Sample001
    {
        public static void ShowDialog()
        {
            MessageBox.Show("Sample001.ShowDialog()");
        }

        public static void ShowDialog(string text)
        {
            MessageBox.Show(text);
        }
    }

    public class Sample003
    {
        /// <summary>
        /// Static, so one value is seen by every caller and any code can reassign it; message, by
        /// contrast, belongs to each instance.
        /// </summary>
        public static string text = "テスト";
        public string message;

        public Sample003(String message)
        {
            this.message = message;
        }
    }

    public class Sample005
    {
        /// <summary>
        /// Backing field for Text; a set through the property changes the value for every reader in
        /// the process.
        /// </summary>
        private static string _Text = "テスト";
        public static string Text {
            get
            {
                return _Text;
            }
            set
            {
                _Text = value;
            }
        }


        public string Message
        {
            get;
            set;
        }

        public Sample005(string message)
        {
            this.Message = message;
        }
    }

    public class Sample006
    {
        public string[] Month
        {
            get;
            set;
        }

        public Sample006()
        {
            // Twelve entries with January at index 0, so month n is Month[n - 1]; the public
            // setter lets callers replace the whole array.
            this.Month = new string[] { "Jan.", "Feb.", "Mar.", "Apr.", "May.", "Jun.", "Jul.", "Aug.", "Sep.", "Oct.", "Nov.", "Dec." };
        }
    }

    public class Sample007
    {
        public Sample007()
        {
        }

        public void ExceptionTest()
        {
            // Always throws, so every caller must expect NotImplementedException.
            throw new NotImplementedException("");
        }
    }

    public class Sample008
    {
        private double d;
        private int i;
        private float f;
        private string s;

        public Sample008(double d, int i, float f, string s)
        {
            this.d = d;
            this.i = i;
            this.f = f;
            this.s = s;
        }

        public string GetText()
        {
            // string.Format uses the current culture, so (1.5, 2, 0.25f, "a") gives "double:1.5,
            // int:2, float:0.25, string:a" or "1,5" for the double, depending on locale; a null s
            // formats as empty.
            return string.Format("double:{0}, int:{1}, float:{2}, string:{3}", d, i, f, s);
        }
    }

    public class Sample009A
    {
        public Sample009A()
        {
        }

        public string GetText()
        {
            return "これはSample009Aクラスです。";
        }
    }

    public class Sample009B
    {
        public Sample009B()
        {
        }

        public string GetText()
        {
            return "これはSample009Bクラスです。";
        }
    }

    public class SampleEx
    {
        public string text;
        public string json;

        public SampleEx(string text)
        {
            this.text = text;
            // Quotes, backslashes and control characters are escaped so that json stays valid
            // JSON; a null text gives an empty string value.
            var escaped = new System.Text.StringBuilder();
            foreach (char c in text ?? "")
            {
                if (c == '"' || c == '\\')
                {
                    escaped.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    escaped.AppendFormat("\\u{0:x4}", (int)c);
                }
                else
                {
                    escaped.Append(c);
                }
            }
            // Built once here, so text a"b gives {"text" : "a\"b"}; a later change to the text
            // field does not update json.
            this.json = "{\"text\" : \"" + escaped + "\"}";
        }
    }

    public class Sample010
    {
        private SampleEx ex;

        public Sample010(SampleEx ex)
        {
            this.ex = ex;
        }

        public string GetPlainText()
        {
            // Read at call time, so this reflects later changes to ex.text while GetJsonText keeps
            // the constructor-time JSON; a null ex makes both getters throw.
            return this.ex.text;
        }

        public string GetJsonText()
        {
            return this.ex.json;
        }
    }

    public class Sample011
    {
        public Sample011()
        {
        }

        public static double GetPI()
        {
            return Math.PI;
        }
    }

    public class Sample012
    {
        public System.Collections.Generic.List<string> ProgrammingLanguages;

        public Sample012()
        {
            // List order follows the Add calls, so index 1 is "C#".
            ProgrammingLanguages = new System.Collections.Generic.List<string>();
            ProgrammingLanguages.Add("Visual Basic");
            ProgrammingLanguages.Add("C#");
            ProgrammingLanguages.Add("PHP: Hypertext Preprocessor");
            ProgrammingLanguages.Add("C++");
        }
    }

    public class Sample013
    {
        public System.Collections.Generic.Dictionary<string, string> Numbers;

        public Sample013()
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, which is why the three
            // keys must stay distinct.
            Numbers = new System.Collections.Generic.Dictionary<string, string>();
            Numbers.Add("いち", "壱");
            Numbers.Add("に", "弐");
            Numbers.Add("さん", "参");
        }
    }


}
