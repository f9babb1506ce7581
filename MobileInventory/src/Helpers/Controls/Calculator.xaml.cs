/*
 * A modal keypad page that builds an infix formula as text in stepsText while resultText shows the
 * current entry. Button handlers append digits, operators and the culture's decimal separator. On
 * equals, OnCalculate splits the formula on spaces, folds × and ÷ before + and -, broadcasts the
 * double through MessagingCenter and closes the page. The currentState field links the handlers,
 * so a result is only computed after a number has been typed following an operator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Helpers.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Calculator : ContentPage
    {
        /// <summary>
        /// 1 after clearing, -2 after an operator, 2 once a digit follows that operator, -1 after a
        /// result; OnCalculate runs only in state 2.
        /// </summary>
        private int currentState = 1;

        public Calculator(double? quantity = null)
        {
            InitializeComponent();

            decimalSeparatorButton.Text = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // Resets both displays and the state before any starting quantity is shown, so a
            // preset value still needs an operator and a number before equals works.
            OnClear(this, null);

            if (quantity != null)
            {
                this.resultText.Text = quantity.ToString();
                stepsText.Text = quantity.ToString();
            }
        }

        void OnSelectNumber(object sender, EventArgs e)
        {
            string val = (sender as Button).Text;

            // A lone "0" or a just-finished operator or result means the next digit starts a new
            // entry instead of extending the old one.
            if (resultText.Text == "0" || currentState < 0)
            {
                resultText.Text = "";
                if (currentState < 0)
                    currentState *= -1;

            }

            resultText.Text += val;

            double result;
            double.TryParse(resultText.Text, out result);

            if (!string.IsNullOrEmpty(stepsText.Text))
            {
                int charValue;

                // A space goes before the digit only when the formula ends in an operator, e.g.
                // "12 +" then 5 gives "12 + 5". Leading zeros of an entry are not copied into the
                // formula.
                stepsText.Text += !int.TryParse(stepsText.Text.LastOrDefault().ToString(), out charValue)
                                   && !stepsText.Text.LastOrDefault().ToString().Equals(decimalSeparatorButton.Text)
                                   && !stepsText.Text.LastOrDefault().ToString().Equals(" ")
                                    ? " " + val : (result != 0 || resultText.Text.Contains(decimalSeparatorButton.Text)) ? val : "";

            }
            else
                stepsText.Text = val;
        }

        void OnSelectOperator(object sender, EventArgs e)
        {
            currentState = -2;
            string val = (sender as Button).Text;

            int charValue;

            // After a digit the operator becomes a new token; otherwise the last character (a
            // previous operator or separator) is replaced, e.g. "12 +" then × gives "12 ×".
            if (int.TryParse(stepsText.Text.LastOrDefault().ToString(), out charValue))
            {
                stepsText.Text += $" {val}";
            }
            else
            {
                if (stepsText.Text.Length > 0)
                    stepsText.Text = stepsText.Text.Remove(stepsText.Text.Length - 1);
                stepsText.Text += int.TryParse(stepsText.Text.LastOrDefault().ToString(), out charValue) ? $" {val}" : val;
            }
        }

        async void OnCalculate(object sender, EventArgs e)
        {
            if (currentState == 2)
            {
                var valueList = GetValuesFromFormula(stepsText.Text);
                var operatorsList = GetOperatorsFromFormula(stepsText.Text);

                // Every token that fails to parse as a number, including empty ones, counts as an
                // operator, so any malformed formula fails this check and nothing happens.
                if (valueList.Count != operatorsList.Count + 1)
                    return;

                // Multiplication and division are applied first, left to right. Each one merges
                // its two operands into one value. For "2 + 3 × 4" the values become [2, 12] and
                // the operators [+].
                while (operatorsList.Contains("×") || operatorsList.Contains("÷"))
                {
                    int index = operatorsList.IndexOf(operatorsList.Where(o => o == "×" || o == "÷").FirstOrDefault());

                    valueList[index] = Calculate(valueList[index], valueList[index + 1], operatorsList[index]);
                    valueList.RemoveAt(index + 1);
                    operatorsList.RemoveAt(index);
                }

                var valueResult = valueList[0];

                // Calculates the remaining values.
                int i = 0;
                // What remains is folded left to right: 2 + 12 gives 14.
                for (int k = 1; k < valueList.Count(); k++)
                {
                    valueResult = Calculate(valueResult, valueList[k], operatorsList[i]);
                    i++;
                }

                resultText.Text = valueResult.ToString();

                currentState = -1;

                // Listeners subscribed to "CalculatorResult" on this page type receive the result
                // before the modal page closes.
                MessagingCenter.Send(this, "CalculatorResult", valueResult);

                await Navigation.PopModalAsync();
            }
        }

        double Calculate(double value1, double value2, string mathOperator)
        {
            // Any unknown operator gives 0. Division by zero follows double rules and yields
            // infinity or NaN rather than throwing.
            double result = 0;
            switch (mathOperator)
            {
                case "÷":
                    result = value1 / value2;
                    break;
                case "×":
                    result = value1 * value2;
                    break;
                case "+":
                    result = value1 + value2;
                    break;
                case "-":
                    result = value1 - value2;
                    break;

            }

            return result;
        }

        List<double> GetValuesFromFormula(string formula)
        {
            var splitFormula = formula.Split(' ');
            var valuesList = new List<double>();

            // Extracts the individual values.
            foreach (var item in splitFormula)
            {
                double aux;
                // Parsing uses the current culture, which matches the separator shown on the
                // decimal button.
                if (double.TryParse(item, out aux))
                    valuesList.Add(aux);
            }

            return valuesList;
        }

        List<string> GetOperatorsFromFormula(string formula)
        {
            var splitFormula = formula.Split(' ');
            var operatorsList = new List<string>();

            foreach (var item in splitFormula)
            {
                double aux;
                if (!double.TryParse(item, out aux))
                    operatorsList.Add(item);
            }

            return operatorsList;
        }
        void OnDecimalSeparator(object sender, EventArgs e)
        {
            string val = (sender as Button).Text;

            resultText.Text += val;

            int charValue;
            // An entry that starts with the separator gets a leading zero, e.g. "12 +" then "."
            // gives "12 + 0.".
            stepsText.Text += (!string.IsNullOrEmpty(stepsText.Text)
                                    && int.TryParse(stepsText.Text.LastOrDefault().ToString(), out charValue))
                                        ? val : (!string.IsNullOrEmpty(stepsText.Text)) ? $" 0{val}" : $"0{val}";
        }

        void OnClear(object sender, EventArgs e)
        {
            currentState = 1;
            resultText.Text = "0";
            stepsText.Text = "";
        }

        void OnClearEntry(object sender, EventArgs e)
        {
            resultText.Text = "0";
            // Drops the last space-separated token, e.g. "12 + 5" becomes "12 +". A formula
            // without spaces is emptied.
            stepsText.Text = stepsText.Text.Contains(" ") ? stepsText.Text.Remove(stepsText.Text.LastIndexOf(" ")) : "";
        }

        void OnBackspace(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(resultText.Text))
            {
                resultText.Text = resultText.Text.Length > 0 ? resultText.Text.Remove(resultText.Text.Length - 1) : resultText.Text;
                double number;

                // Reparsing normalises the entry, e.g. "1.5" becomes "1." and then "1".
                if (double.TryParse(resultText.Text, out number))
                {
                    resultText.Text = number.ToString();
                }

                stepsText.Text = stepsText.Text.Length > 0 ? stepsText.Text.Remove(stepsText.Text.Length - 1) : stepsText.Text;

                // A trailing separator is also removed from the formula, keeping it in step with
                // the normalised entry.
                if (stepsText.Text.LastOrDefault().ToString().Equals(decimalSeparatorButton.Text))
                    stepsText.Text = stepsText.Text.Length > 0 ? stepsText.Text.Remove(stepsText.Text.Length - 1) : stepsText.Text;

            }
        }

        /// <summary>
        /// Closes without sending a result.
        /// </summary>
        async void OnExit(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
    }
}
