// Example host: does the part of Excel with Excel-DNA, which are not served here. It loads the
// named ranges of a text file into the Excel stand-in, starts the add-in, calls one worksheet
// function with arguments converted as Excel-DNA converts them, prints the result and closes the
// add-in. With --licence it runs the licence check and opens the registration dialog instead.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ExcelDna.Integration;

namespace Example
{
    public static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--licence")
            {
                return Licence(args.Skip(1).ToArray());
            }
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example.exe <ranges file> <function> [arguments...] | --licence [keys to try...]");
                return 2;
            }
            ExcelDnaUtil.Application = new Microsoft.Office.Interop.Excel.Application(ReadRanges(args[0]));
            ActuarialFunctions.ActuarialFunctions addIn = new ActuarialFunctions.ActuarialFunctions();
            addIn.AutoOpen();
            object result;
            try
            {
                result = Call(args[1], args.Skip(2).ToArray());
            }
            catch (Exception ex)
            {
                result = ExcelIntegration.Handler(ex is TargetInvocationException ? ex.InnerException : ex);
            }
            foreach (object cell in result is Array ? ((Array)result).Cast<object>() : new[] { result })
            {
                Console.WriteLine(cell is DateTime ? ((DateTime)cell).ToString("yyyy-MM-dd") : Convert.ToString(cell, CultureInfo.InvariantCulture));
            }
            addIn.AutoClose();
            return 0;
        }

        /// <summary>
        /// Blocks separated by blank lines: the range name, then one line per row with the cells
        /// separated by commas. Numbers become doubles, yyyy-MM-dd dates their serial numbers,
        /// TRUE and FALSE Booleans, empty cells null and anything else text. A single cell is a
        /// value, any other block a 1-based object[,], as Value2 gives them.
        /// </summary>
        public static Dictionary<string, object> ReadRanges(string path)
        {
            Dictionary<string, object> ranges = new Dictionary<string, object>();
            foreach (string block in Regex.Split(File.ReadAllText(path).Replace("\r", ""), @"\n\s*\n"))
            {
                string[] lines = block.Trim('\n').Split('\n');
                if (lines.Length < 2)
                {
                    continue;
                }
                object[][] rows = lines.Skip(1).Select(line => line.Split(',').Select(Cell).ToArray()).ToArray();
                object[,] cells = (object[,])Array.CreateInstance(typeof(object), new[] { rows.Length, rows.Max(r => r.Length) }, new[] { 1, 1 });
                for (int r = 0; r < rows.Length; r++)
                {
                    for (int c = 0; c < rows[r].Length; c++)
                    {
                        cells[r + 1, c + 1] = rows[r][c];
                    }
                }
                ranges[lines[0].Trim()] = cells.Length == 1 ? cells[1, 1] : cells;
            }
            return ranges;
        }

        static object Cell(string text)
        {
            text = text.Trim();
            double number;
            DateTime date;
            if (text == "")
            {
                return null;
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number;
            }
            if (DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date.ToOADate();
            }
            if (text.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || text.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
            {
                return bool.Parse(text);
            }
            return text;
        }

        /// <summary>
        /// Calls a worksheet function by name. An argument is a cell, a comma-separated list (a
        /// range), or a nested call such as LX(1;UP94ICA) whose arguments are separated by ';'.
        /// </summary>
        static object Call(string name, string[] arguments)
        {
            MethodInfo method = typeof(ActuarialFunctions.ActuarialFunctions).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (method == null)
            {
                throw new ArgumentException("No worksheet function is named " + name);
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                values[i] = Argument(i < arguments.Length ? arguments[i] : "", parameters[i].ParameterType);
            }
            return method.Invoke(null, values);
        }

        /// <summary>
        /// Converts as Excel-DNA does: an omitted argument is ExcelMissing for object, a one-cell
        /// missing range for object[], an empty array, "" or the type's zero value otherwise; text
        /// parameters take the argument as written; a serial number becomes a DateTime for a date
        /// parameter.
        /// </summary>
        static object Argument(string text, Type type)
        {
            Match call = Regex.Match(text, @"^(\w+)\((.*)\)$");
            if (type == typeof(string) && !call.Success)
            {
                return text;
            }
            object value = text == "" ? ExcelMissing.Value
                : call.Success ? Call(call.Groups[1].Value, call.Groups[2].Value.Split(';'))
                : text.Contains(",") ? text.Split(',').Select(Cell).ToArray()
                : Cell(text);
            Array array = value as Array;
            if (type == typeof(object))
            {
                return value;
            }
            if (type == typeof(object[]))
            {
                return array != null ? array.Cast<object>().ToArray() : new[] { value };
            }
            if (type == typeof(double[]))
            {
                return (array ?? new[] { value }).Cast<object>().Where(v => !(v is ExcelMissing)).Select(v => Convert.ToDouble(v)).ToArray();
            }
            if (value is ExcelMissing)
            {
                return type == typeof(string) ? "" : Activator.CreateInstance(type);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.FromOADate(Convert.ToDouble(value));
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs the licence check, then opens the registration dialog. Each key given is typed into
        /// the dialog and submitted, and the dialog's answer printed; after the last one the dialog
        /// is cancelled. With no keys the dialog waits for the user.
        /// </summary>
        static int Licence(string[] keys)
        {
            Console.WriteLine("VerifyRegistration: " + Registration.Instance.VerifyRegistration());
            Console.WriteLine("ValidUntil: " + Registration.Instance.ValidUntil().ToString("yyyy-MM-dd"));
            if (keys.Length > 0)
            {
                EventHandler enterKeys = null;
                enterKeys = delegate
                {
                    Form form = Application.OpenForms.OfType<Utilities.Forms.Key>().FirstOrDefault();
                    if (form == null || !form.Visible)
                    {
                        return;
                    }
                    Application.Idle -= enterKeys;
                    Console.WriteLine("Machine code: " + form.Controls["machineCode"].Text);
                    foreach (string key in keys)
                    {
                        form.Controls["keyText"].Text = key;
                        ((Button)form.Controls["ok"]).PerformClick();
                        Console.WriteLine("Key '" + key + "': " + (form.DialogResult == DialogResult.OK ? "accepted" : form.Controls["message"].Text));
                    }
                    ((Button)form.Controls["cancel"]).PerformClick();
                };
                Application.Idle += enterKeys;
            }
            Console.WriteLine("Dialog closed: " + Registration.Instance.ShowRegistrationForm());
            return 0;
        }
    }
}
