using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;

namespace PelbeRo.Guide
{
    /// <summary>
    /// The wizard's panel of one function: a labelled field per argument slot, in slot order, named by the
    /// function's Idx fields that point at the slot ("Argument n" where none does); the query area is the form's own
    /// field. A slot with choices offers them by their labels and takes their tokens; other text is taken as typed.
    /// </summary>
    public class UcFunction : UserControl
    {
        private readonly AProviderFunction _func;

        private readonly List<Tuple<int, Control, List<string[]>>> _fields = new List<Tuple<int, Control, List<string[]>>>();

        public UcFunction(AProviderFunction func)
        {
            _func = func;
            Dock = DockStyle.Fill;
            AutoScroll = true;
            var slots = typeof(AProviderFunction).GetFields()
                .Where(f => f.Name.StartsWith("Idx") && f.FieldType == typeof(int))
                .Select(f => Tuple.Create((int)f.GetValue(func), f.Name.Substring(3)))
                .ToList();
            for (int i = 0, row = 0; i < func.ArgumentList.Length; i++)
            {
                if (i == func.IdxQueryArea)
                    continue;
                var names = slots.Where(s => s.Item1 == i).Select(s => s.Item2).ToArray();
                var name = names.Length > 0 ? names[0] : "Argument" + (i + 1);
                var choices = names.Select(ChoicesOf).FirstOrDefault(c => c != null);
                var argument = func.ArgumentList[i] ?? "";
                var field = choices == null ? new TextBox() : (Control)new ComboBox { DropDownStyle = ComboBoxStyle.DropDown };
                (field as ComboBox)?.Items.AddRange(choices.Select(c => (object)c[0]).ToArray());
                field.Name = name;
                field.SetBounds(163, 3 + row * 28, 300, 24);
                Controls.Add(new Label { Text = names.Length > 0 ? string.Join(" / ", names) : name, Left = 3, Top = 6 + row * 28, Width = 155 });
                Controls.Add(field);
                field.Text = choices?.FirstOrDefault(c => c[1].Equals(argument, StringComparison.OrdinalIgnoreCase))?[0] ?? argument;
                _fields.Add(Tuple.Create(i, field, choices));
                row++;
            }
        }

        /// <summary>
        /// The choices of a slot, each a label and the token written for it: the connections, the match warnings
        /// of the function's key ranges, trim, show zero and orientation; null for a slot of free text.
        /// </summary>
        private List<string[]> ChoicesOf(string slot)
        {
            switch (slot)
            {
                case "Connection":
                    return Globals.PelbeRo.Connections.Select(c => new[] { c.ConnectionName, c.ConnectionName.AddArg() }).ToList();
                case "MatchWarning":
                    bool vertical = _func.IdxVerticalRange != 1000, horizontal = _func.IdxHorizontalRange != 1000;
                    return vertical && horizontal ? FrmGuide.LWarnings : vertical ? FrmGuide.LWarningsVertical : FrmGuide.LWarningsHorizontal;
                case "TrimOutput":
                case "TrimMatch":
                    return FrmGuide.LTrim;
                case "Zero":
                    return FrmGuide.LShowZero;
                case "PrintOrientation":
                    return new List<string[]> { new[] { "Vertical", AProviderFunction.VerticalArg }, new[] { "Horizontal", AProviderFunction.HorizontalArg } };
                case "PivotOrientation":
                    return new List<string[]> { new[] { "In row ref", AProviderFunction.InRowRefArg }, new[] { "In column ref", AProviderFunction.InColRefArg } };
                default:
                    return null;
            }
        }

        /// <summary>
        /// The function, with the fields copied into its arguments.
        /// </summary>
        public AProviderFunction GetFunc()
        {
            foreach (var field in _fields)
            {
                var text = field.Item2.Text.Trim();
                _func.ArgumentList[field.Item1] = field.Item3?.FirstOrDefault(c => c[0] == text)?[1] ?? text;
            }
            return _func;
        }
    }
}
