// Stand-in for the outside library class Expressions.ExpressionEvaluator, the base of the rule
// engine's DorisExpressionEvaluator. Parsing and arithmetic are done by the NCalcSync package.
// Variables are read through three functions, each answered by a delegate the subclass sets:
//   V('name')     -> GetValueDelegate (a number; -1 means missing)
//   S('name')     -> GetStringValueDelegate (a text)
//   IsSet('name') -> IsSetValueDelegate (true when the field has a value)
// Operators are NCalc's: = == != <> < <= > >=, and/&&, or/||, not/!, + - * / %, and 'text' literals.
using System;
using NCalc;

namespace Expressions
{
    public class ExpressionEvaluator
    {
        public delegate bool IsSetValueDelegateType(string name);
        public delegate double GetValueDelegateType(string name);
        public delegate string GetStringValueDelegateType(string name);

        /// <summary>Answers IsSet('name').</summary>
        public IsSetValueDelegateType IsSetValueDelegate { get; set; }

        /// <summary>Answers V('name'); -1 stands for a missing value.</summary>
        public GetValueDelegateType GetValueDelegate { get; set; }

        /// <summary>Answers S('name').</summary>
        public GetStringValueDelegateType GetStringValueDelegate { get; set; }

        /// <summary>When true, every variable named in the expression is asked for before evaluation,
        /// so an unknown name fails at once instead of only on the branch that reads it.</summary>
        public virtual bool CheckVariables { get { return true; } }

        public string ExpressionString { get; }

        private static readonly System.Text.RegularExpressions.Regex VariablePattern =
            new System.Text.RegularExpressions.Regex(@"\b(V|S|IsSet)\(\s*'([^']*)'\s*\)");

        public ExpressionEvaluator(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
                throw new ArgumentException("The expression is empty.", nameof(expression));
            ExpressionString = expression;
        }

        /// <summary>Evaluates the expression; a result that is not a boolean is an error.</summary>
        public bool Evaluate()
        {
            var expression = new Expression(ExpressionString, ExpressionOptions.NoCache);
            if (expression.HasErrors())
                throw new FormatException("Expression error in '" + ExpressionString + "': " + expression.Error?.Message);

            if (CheckVariables)
            {
                // Every literal variable name is asked for up front from the delegate of its
                // function, so an unknown name fails even on a branch that is never evaluated.
                foreach (System.Text.RegularExpressions.Match m in VariablePattern.Matches(ExpressionString))
                {
                    string variable = m.Groups[2].Value;
                    switch (m.Groups[1].Value)
                    {
                        case "V": GetValueDelegate(variable); break;
                        case "S": GetStringValueDelegate(variable); break;
                        default: IsSetValueDelegate(variable); break;
                    }
                }
            }

            expression.Functions["V"] = data => GetValueDelegate(Convert.ToString(data.Evaluate(0)));
            expression.Functions["S"] = data => GetStringValueDelegate(Convert.ToString(data.Evaluate(0)));
            expression.Functions["IsSet"] = data => IsSetValueDelegate(Convert.ToString(data.Evaluate(0)));

            object result = expression.Evaluate();
            if (result is not bool b)
                throw new InvalidOperationException("Expression '" + ExpressionString + "' does not give true or false.");
            return b;
        }
    }
}
