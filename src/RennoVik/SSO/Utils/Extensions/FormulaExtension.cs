/*
 * Validates and evaluates formulas over result codes: conditions such as A>=50, B>C+ or a bare
 * code, joined by AND or OR, wrapped in parentheses, or a single leading NOT. ValidFormula works
 * token by token, while OldValidFormula rewrites AND/OR into && and || and counts regex matches.
 * Both then require that each variable is compared only with numbers in 0-100 or only with letter
 * grades A-E. An optional subjects map can also require numeric values (true) or letters (false)
 * for a variable. EvaluateExpression turns each condition into true or false by checking a
 * Result's PreReqResult through EvaluateCondition, then evaluates the resulting boolean text with
 * the Roslyn C# scripting API. The remaining public methods are standalone checks on single
 * values, codes and formula lists.
 */
using RennoVik.SSO.Configuration.Enums;
using RennoVik.SSO.Data.Models;
using RennoVik.SSO.Utils.CourseResults;
using RennoVik.SSO.Utils.Exceptions;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RennoVik.SSO.Utils.Extensions
{
    /// <summary>
    /// Holds no state: each method works only on its arguments, so the methods can be called in any
    /// order.
    /// </summary>
    public static class FormulaExtension
    {
        /// <summary>
        /// ValidFormula treats a token as a logical operator when Enum.TryParse accepts it, so
        /// these member names are the operator words a formula uses once it has been upper-cased.
        /// </summary>
        public enum OperatorType
        {
            NOT,
            AND,
            OR
        }

        /// <summary>
        /// Kind of each token that ValidFormula records; the kind of the previous element decides
        /// whether the next token may follow it.
        /// </summary>
        public enum ElementType
        {
            Equation,
            Operator,
            Brackets
        }

        /// <summary>
        /// One token of a formula, kept in parse order; BracketsOpen is true for '(', false for ')'
        /// and null for operators and equations.
        /// </summary>
        private class Element
        {
            public Element(ElementType elementType, String value, bool? bracketsOpen = null)
            {
                ElementType = elementType;
                Value = value;
                BracketsOpen = bracketsOpen;
            }

            public Element(Equation equation, String value) 
                : this(ElementType.Equation, value)
            {
                Equation = equation;
            }

            public ElementType ElementType { get; private set; }
            public String Value { get; private set; }
            public Equation Equation { get; set; }
            public bool? BracketsOpen { get; set; }
        }
        /// <summary>
        /// A single condition split by the regex in ValidFormula: 'A&gt;=50' gives Left A, Operator
        /// &gt;= and Right 50, while a bare 'B' leaves Operator and Right null.
        /// </summary>
        private class Equation
        {
            public String Left { get; set; }
            public String Operator { get; set; }
            public String Right { get; set; }

            public Equation()
            {

            }
        }

        /// <summary>
        /// Checks a space-separated formula and returns (valid, message, variables). On success the
        /// message is the upper-cased formula, and the list holds each compared variable that is
        /// not in subjects and whose values are all in-range numbers (true) or all in-range grades
        /// (false). Structural errors return TR_INCORRECT_FORMULA_EXC, and value errors return
        /// their messages joined by commas. Trace: '(A&gt;=50 AND B) OR C' splits into '(A&gt;=50',
        /// AND, 'B)', OR, C, giving three equations, two operators and brackets back at zero, so it
        /// passes with [(A, true)].
        /// </summary>
        public static (bool valid, string message, List<(string name, bool isAllNumeric)> variablesOfAllNumbersOrLetters) ValidFormula(string formula, Dictionary<string, bool> subjects = null)
        {
            // An empty or null formula counts as valid and is returned as the message, with no
            // variable list.
            if (String.IsNullOrEmpty(formula))
                return (true, formula, null);

            if (formula.Length < 3)
                return (false, "TR_INCORRECT_FORMULA_EXC", null);

            // Upper-casing makes operator words and grade letters case-insensitive, and the
            // upper-cased text is what a successful call returns.
            formula = formula.ToUpper();

            // Tokens are split on single spaces, so a condition must be written without inner
            // spaces ('A>=50', not 'A >= 50'), and a double space yields an empty token that is
            // rejected below.
            var equations = formula.Split(' ');

            // The closing count check needs these totals: without NOT there must be exactly one
            // more equation than operators, and with NOT the two counts must be equal.
            var isContainsNot = false;

            int bracketsOpen = 0;
            int operatorsParsed = 0;
            int equationsParsed = 0;

            var elements = new List<Element>();
            var variablesOfAllNumbersOrLetters = new List<(string name, bool isAllNumeric)>();

            var errorMessageList = new List<string>();

            // Groups every compared equation by its left-hand variable, so the value checks after
            // the loop see all the values a variable is compared with.
            var validationDictionary = new Dictionary<string, List<Equation>>();

            foreach (var equationCondition in equations)
            {
                if (String.IsNullOrEmpty(equationCondition))
                    return (false, "TR_INCORRECT_FORMULA_EXC", null);

                //* Check for logic operator
                if (Enum.TryParse(equationCondition, out OperatorType operatorType))
                {
                    // NOT is accepted only once, only as the first token and only in a two-token
                    // formula such as 'NOT A'.
                    if (operatorType == OperatorType.NOT)
                    {
                        if (isContainsNot)
                            return (false, "TR_INCORRECT_FORMULA_EXC", null);

                        if (equations.Length != 2)
                            return (false, "TR_INCORRECT_FORMULA_EXC", null);

                        isContainsNot = true;

                        if (elements.Any())
                            return (false, "TR_INCORRECT_FORMULA_EXC", null);
                    }

                    // Two operators in a row are rejected; an operator as the first token passes
                    // here but fails the count check at the end.
                    var lastElement = elements.LastOrDefault();

                    if (lastElement != null && lastElement.ElementType == ElementType.Operator)
                        return (false, "TR_INCORRECT_FORMULA_EXC", null);

                    operatorsParsed++;

                    elements.Add(new Element(ElementType.Operator, equationCondition));
                    continue;
                }

                var localFormula = equationCondition;

                //* Check for bracket
                var prefixedBrackets = CheckFrontBrackets(localFormula);
                // Brackets are only recognised when attached to a condition, as in '((A' or 'B))';
                // a lone '(' token leaves an empty string that the regex below rejects.
                if (prefixedBrackets > 0)
                {
                    //* Add prefixed brackets
                    for (int i = 0; i < prefixedBrackets; i++)
                    {
                        elements.Add(new Element(ElementType.Brackets, "(", true));
                        bracketsOpen++;
                    }

                    //* Remove prefixed brackets from formula
                    localFormula = localFormula.Substring(prefixedBrackets);
                }

                // Trailing ')' characters are cut off here but added as elements only after the
                // equation, so the element order matches the text.
                var postfixedBrackets = CheckBackBrackets(localFormula);
                if (postfixedBrackets > 0)
                {
                    localFormula = localFormula.Substring(0, localFormula.Length - postfixedBrackets);
                }

                // Captures the variable, an optional comparison and an optional value; because $
                // must follow, a grade such as 'B+' falls through to the last alternative when the
                // first one stops at 'B'.
                var regex = new Regex(@"^([A-Z0-9]+)\s*(>=|<=|>|<)?\s*([A-Z0-9]+|100|[1-9]?\d|[A-E][+-]?)?$", RegexOptions.IgnoreCase);
                var match = regex.Match(localFormula);

                if (!match.Success)
                    return (false, "TR_INCORRECT_FORMULA_EXC", null);

                //* Check previous element
                var prevElement = elements.LastOrDefault();
                // An equation may follow only an operator or an opening bracket; after ')' or
                // directly after another equation, the formula is rejected.
                if (prevElement != null)
                {
                    if ((prevElement.ElementType == ElementType.Brackets && !prevElement.BracketsOpen.Value)
                        || !(prevElement.ElementType == ElementType.Brackets || elements.LastOrDefault().ElementType == ElementType.Operator))
                    {
                        return (false, "TR_INCORRECT_FORMULA_EXC", null);
                    }
                }

                var left = match.Groups[1].Value;
                var op = match.Groups[2].Success ? match.Groups[2].Value : null;
                var right = match.Groups[3].Success ? match.Groups[3].Value : null;

                var equation = new Equation
                {
                    Left = left,
                    Operator = op,
                    Right = right
                };

                // Only full comparisons are collected; a bare variable like 'B' has no value to
                // check, and this also keeps Right non-null for the regex checks after the loop.
                if (equation.Operator != null && equation.Right != null)
                {
                    if (!validationDictionary.ContainsKey(left))
                    {
                        validationDictionary.Add(left, new List<Equation>());
                    }

                    validationDictionary[left].Add(equation);
                }

                elements.Add(new Element(equation, localFormula));
                equationsParsed++;

                //* Add postfixed brackets for this parsed equation
                if (postfixedBrackets > 0)
                {
                    for (int i = 0; i < postfixedBrackets; i++)
                    {
                        elements.Add(new Element(ElementType.Brackets, ")", false));
                        bracketsOpen--;
                    }
                }

                // Checked after each token, so a ')' that closes more brackets than are open fails
                // at once, even if later brackets would even out the count.
                if (bracketsOpen < 0)
                    return (false, "TR_INCORRECT_FORMULA_EXC", null);
            }

            // For each compared variable these flags cover all of its values: IsAllNumeric needs
            // every value to be digits, and IsAllNumericAndLessThanOrEqual100 also needs each to
            // be at most 100. IsAllLetter needs one letter with an optional + or -, and
            // IsLetterGradeInRange narrows that letter to A-E. For A>=50 together with A<B,
            // IsAllNumeric and IsAllLetter are both false.
            var nonCompliantVariables = validationDictionary
                .Where(x => x.Value.Any())
                .Select(kvp => (Name: kvp.Key, All: kvp.Value.Any(), IsAllNumeric: kvp.Value.All(v => Regex.IsMatch(v?.Right, @"^\d+(\.\d+)?$")),
                    IsAllNumericAndLessThanOrEqual100: kvp.Value.All(v => Regex.IsMatch(v?.Right, @"^\d+(\.\d+)?$") && decimal.TryParse(v.Right, out decimal result) && result <= 100),
                    IsAllLetter: kvp.Value.All(v => Regex.IsMatch(v?.Right, @"^[A-Z][+-]?$")),
                    IsLetterGradeInRange: kvp.Value.All(v => Regex.IsMatch(v.Right, @"^[A-E][+-]?$"))
                ));

            foreach (var nonCompliantVariable in nonCompliantVariables.ToList())
            {
                // At most one of these three messages is added per variable: mixed or other
                // values, a number above 100 (reported as '0-100'), or a letter outside A-E
                // (listing GradeHelper's valid grades).
                if (!nonCompliantVariable.IsAllNumeric && !nonCompliantVariable.IsAllLetter)
                {
                    errorMessageList.Add(string.Format("{0} value must be {1}", nonCompliantVariable.Name, "either a number or a letter"));
                }
                else if (nonCompliantVariable.IsAllNumeric && !nonCompliantVariable.IsAllNumericAndLessThanOrEqual100)
                {
                    errorMessageList.Add(string.Format("{0} value must be {1}", nonCompliantVariable.Name, String.Join("-", 0, 100)));
                }
                else if (nonCompliantVariable.IsAllLetter && !nonCompliantVariable.IsLetterGradeInRange)
                {
                    errorMessageList.Add(string.Format("{0} value must be {1}", nonCompliantVariable.Name, String.Join(", ", GradeHelper.GetValidGrades())));
                }

                // A subjects value of true requires numeric comparisons for that variable and
                // false requires letters; a mismatch adds a message on top of any added above.
                if (subjects != null && subjects.ContainsKey(nonCompliantVariable.Name))
                {
                    if (subjects[nonCompliantVariable.Name] && (!nonCompliantVariable.IsAllNumeric || nonCompliantVariable.IsAllLetter))
                    {
                        errorMessageList.Add(string.Format("{0} value must be {1}", nonCompliantVariable.Name, "NUMERIC"));
                    }

                    if (!subjects[nonCompliantVariable.Name] && (nonCompliantVariable.IsAllNumeric || !nonCompliantVariable.IsAllLetter))
                    {
                        errorMessageList.Add(string.Format("{0} value must be {1}", nonCompliantVariable.Name, "LETTERS"));
                    }
                }

                // Variables that subjects does not fix are reported back when their values are
                // consistently in-range numbers or consistently in-range grades, with the bool
                // telling which.
                if (subjects == null || (subjects != null && !subjects.ContainsKey(nonCompliantVariable.Name)))
                {
                    if ((nonCompliantVariable.IsAllNumeric && nonCompliantVariable.IsAllNumericAndLessThanOrEqual100 && !nonCompliantVariable.IsAllLetter) ||
                        (!nonCompliantVariable.IsAllNumeric && nonCompliantVariable.IsLetterGradeInRange && nonCompliantVariable.IsAllLetter))
                    {
                        variablesOfAllNumbersOrLetters.Add((nonCompliantVariable.Name, nonCompliantVariable.IsAllNumeric));
                    }
                }
            }

            // The structural checks run after the value checks but return first, so a formula with
            // both kinds of error reports only the generic code.
            if ((isContainsNot && equationsParsed != operatorsParsed) ||
                (!isContainsNot && (equationsParsed - operatorsParsed) != 1))
            {
                return (false, "TR_INCORRECT_FORMULA_EXC", null);
            }

            if (bracketsOpen != 0)
                return (false, "TR_INCORRECT_FORMULA_EXC", null);

            // Value errors come back as one comma-joined string, with no variable list.
            if (errorMessageList.Count > 0)
                return (false, string.Join(',', errorMessageList), null);

            return (true, formula, variablesOfAllNumbersOrLetters);
        }

        /// <summary>
        /// Counts leading '(' characters: '((A&gt;=50' gives 2.
        /// </summary>
        private static int CheckFrontBrackets(string equation)
        {
            //* Check scheme (((...)))

            return equation.TakeWhile(x => x == '(').Count();
        }

        /// <summary>
        /// Counts trailing ')' characters by reading the string backwards: 'B))' gives 2 and 'B)C'
        /// gives 0.
        /// </summary>
        private static int CheckBackBrackets(string equation)
        {
            return equation.Reverse().TakeWhile(x => x == ')').Count();
        }

        /// <summary>
        /// Validates the same formulas by rewriting the text instead of tokenising it. ' AND ' and
        /// ' OR ' become &amp;&amp; and ||, and conditions are found with a regex, which also
        /// allows spaces around a comparison. The structure is judged by bracket balance and by
        /// there being exactly one more condition than operators. On success the message is the
        /// upper-cased formula with &amp;&amp; and || turned back into ' AND ' and ' OR '.
        /// </summary>
        public static (bool valid, string message, List<(string name, bool isAllNumeric)> variablesOfAllNumbersOrLetters) OldValidFormula(string formula, Dictionary<string, bool> subjects = null)
        {
            if (String.IsNullOrEmpty(formula))
                return (true, formula, null);

            if (formula.Length < 3)
                return (false, "TR_INCORRECT_FORMULA_EXC", null);

            // A leading NOT allows only 'NOT code': exactly two space-separated parts, rewritten
            // to '!code' to match the pattern, and returned as 'NOT CODE'.
            if (formula.TrimStart().StartsWith("NOT", System.StringComparison.OrdinalIgnoreCase))
            {
                if (formula.Split(" ").Count() != 2)
                    return (false, "TR_INCORRECT_FORMULA_EXC", null);

                formula = System.Text.RegularExpressions.Regex.Replace(formula.ToUpper(), @"^\s*NOT\b", "!", RegexOptions.IgnoreCase).Replace(" ", "");

                var notPattern = new Regex(@"^!([\d]*\w+)$", RegexOptions.IgnoreCase);
                var match = notPattern.Match(formula);

                if (match.Success)
                {
                    return (true, formula.Replace("!", "NOT "), null);
                }

                return (false, "TR_INCORRECT_FORMULA_EXC", null);
            }

            int andCount = 0;
            int bracketsOpen = 0;

            // NOT anywhere other than the start is rejected.
            if (formula.Contains(" NOT ", StringComparison.OrdinalIgnoreCase))
            {
                return (false, "TR_INCORRECT_FORMULA_EXC", null);
            }

            var variablesOfAllNumbersOrLetters = new List<(string name, bool isAllNumeric)>();

            var errorMessageList = new List<string>();

            var sb = new StringBuilder(formula.ToUpper());
            sb = sb
                .Replace(" AND ", "&&")
                .Replace(" OR ", "||");

            // Collapses runs such as '&&&&' left by adjacent replacements into a single && (and
            // likewise for |), so each operator is counted once below.
            var replacementFormula = Regex.Replace(sb.ToString(), @"&+", "&&");
            replacementFormula = Regex.Replace(replacementFormula, @"\|+", "||");

            sb.Clear().Append(replacementFormula);

            // Each match is one condition: a name with at least one letter, optionally followed by
            // a comparison and a value; 'A>=50&&B' gives two matches.
            var pattern = new Regex(@"(\d*[A-Za-z]+\w*)(?:\s*([><=]+)\s*([A-Za-z0-9+-]+))?", RegexOptions.IgnoreCase);

            var matches = pattern.Matches(sb.ToString());
            // Groups the matched values by variable name and derives the same number and letter
            // flags as ValidFormula; variables that are never compared with a value are dropped.
            var nonCompliantVariables = matches
                .GroupBy(m => m.Groups[1].Value)
                .ToDictionary(
                    g => g.Key,
                    g => g.Where(x => x.Groups[3].Length > 0).Select(mg => mg.Groups[3].Value).ToList()
                )
                .Where(x => x.Value.Any())
                .Select(kvp => (Name: kvp.Key, All: kvp.Value.Any(), IsAllNumeric: kvp.Value.All(v => Regex.IsMatch(v, @"^\d+(\.\d+)?$")),
                    IsAllNumericAndLessThanOrEqual100: kvp.Value.All(v => Regex.IsMatch(v, @"^\d+(\.\d+)?$") && decimal.TryParse(v, out decimal result) && result <= 100),
                    IsAllLetter: kvp.Value.All(v => Regex.IsMatch(v, @"^[A-Z][+-]?$")),
                    IsLetterGradeInRange: kvp.Value.All(v => Regex.IsMatch(v, @"^[A-E][+-]?$"))
                ));

            foreach (var nonCompliantVariable in nonCompliantVariables.ToList())
            {
                if (!nonCompliantVariable.IsAllNumeric && !nonCompliantVariable.IsAllLetter)
                {
                    errorMessageList.Add(string.Format("{0} value must be {1}", nonCompliantVariable.Name, "either a number or a letter"));
                }
                else if (nonCompliantVariable.IsAllNumeric && !nonCompliantVariable.IsAllNumericAndLessThanOrEqual100)
                {
                    errorMessageList.Add(string.Format("{0} value must be {1}", nonCompliantVariable.Name, String.Join("-", 0, 100)));
                }
                else if (nonCompliantVariable.IsAllLetter && !nonCompliantVariable.IsLetterGradeInRange)
                {
                    errorMessageList.Add(string.Format("{0} value must be {1}", nonCompliantVariable.Name, String.Join(", ", GradeHelper.GetValidGrades())));
                }

                if (subjects != null && subjects.ContainsKey(nonCompliantVariable.Name))
                {
                    if (subjects[nonCompliantVariable.Name] && (!nonCompliantVariable.IsAllNumeric || nonCompliantVariable.IsAllLetter))
                    {
                        errorMessageList.Add(string.Format("{0} value must be {1}", nonCompliantVariable.Name, "NUMERIC"));
                    }

                    if (!subjects[nonCompliantVariable.Name] && (nonCompliantVariable.IsAllNumeric || !nonCompliantVariable.IsAllLetter))
                    {
                        errorMessageList.Add(string.Format("{0} value must be {1}", nonCompliantVariable.Name, "LETTERS"));
                    }
                }

                if (subjects == null || (subjects != null && !subjects.ContainsKey(nonCompliantVariable.Name)))
                {
                    if ((nonCompliantVariable.IsAllNumeric && nonCompliantVariable.IsAllNumericAndLessThanOrEqual100 && !nonCompliantVariable.IsAllLetter) ||
                        (!nonCompliantVariable.IsAllNumeric && nonCompliantVariable.IsLetterGradeInRange && nonCompliantVariable.IsAllLetter))
                    {
                        variablesOfAllNumbersOrLetters.Add((nonCompliantVariable.Name, nonCompliantVariable.IsAllNumeric));
                    }
                }
            }

            // A single pass counts brackets, failing as soon as a ')' has no open partner, and
            // counts each && or || pair as one operator.
            for (int i = 0; i < sb.Length; i++)
            {
                if (sb[i] == '(')
                {
                    bracketsOpen++;
                }

                if (sb[i] == ')')
                {
                    bracketsOpen--;
                    if (bracketsOpen < 0)
                        return (false, "TR_INCORRECT_FORMULA_EXC", null);
                }

                if (i + 1 < sb.Length && (new[] { "&&", "||" }).Contains(string.Concat(sb[i], sb[i + 1])))
                {
                    andCount++;
                }
            }

            // For 'A>=50&&B' there are two matches and one operator, so 2 - 1 = 1 passes; an
            // unclosed '(' or a missing operator fails.
            if (bracketsOpen > 0 || matches.Count - andCount != 1)
            {
                return (false, "TR_INCORRECT_FORMULA_EXC", null);
            }

            if (errorMessageList.Count > 0)
                return (false, string.Join(',', errorMessageList), null);

            return (true, sb.Replace("&&", " AND ").Replace("||", " OR ").ToString(), variablesOfAllNumbersOrLetters);
        }

        /// <summary>
        /// Decides whether a formula holds for the given results, returning (satisfied, a map from
        /// each condition's text to its truth value, the results that were used). A condition is
        /// true when a result with its code exists and, if the condition has a comparison, that
        /// comparison holds. A code with no result makes its condition false.
        /// </summary>
        public static (bool, Dictionary<string, bool> relations, IEnumerable<Result> relationResults) EvaluateExpression(string formula, IEnumerable<Result> results)
        {
            bool satisfied = false;

            var booleanSnapshot = new Dictionary<string, bool>();
            var resultsSnapshot = new List<Result>();

            // 'NOT code' is satisfied only when no result carries that code; a matching result is
            // recorded and makes the formula false.
            if (formula.TrimStart().StartsWith("NOT", System.StringComparison.OrdinalIgnoreCase))
            {
                formula = System.Text.RegularExpressions.Regex.Replace(formula.ToUpper(), @"^\s*NOT\b", "!", RegexOptions.IgnoreCase).Replace(" ", "");

                var pattern = new Regex(@"^[!]([\d]*\w+)$", RegexOptions.IgnoreCase);
                var match = pattern.Match(formula);
                var code = match.Groups[1].Value;

                // SingleOrDefault throws when more than one result has the code, so at most one
                // may match here.
                var sampleResult = results.Where(x => x.PreReqCode.Equals(code)).SingleOrDefault();
                if (sampleResult != null)
                {
                    booleanSnapshot.Add(formula.Replace("!", "NOT "), false);
                    resultsSnapshot.Add(sampleResult);
                }
                else
                {
                    booleanSnapshot.Add(formula.Replace("!", "NOT "), true);
                    satisfied = true;
                }
            }
            else
            {
                // Upper- and lower-case AND/OR become && and ||, and then all spaces are removed,
                // so 'A >= 50 AND B' becomes 'A>=50&&B' before matching.
                formula = formula
                .Replace(" AND ", "&&")
                .Replace(" OR ", "||")
                .Replace(" and ", "&&")
                .Replace(" or ", "||")
                .Replace(" ", "");

                var pattern = new Regex(@"([\d]*\w+)(?:\s*([><=]+)\s*(\w+[+-]?))?");
                var matches = pattern.Matches(formula);
                // How far the text has shifted from the match positions through earlier replacements.
                var offset = 0;

                foreach (Match match in matches)
                {
                    bool result = false;
                    string variable = match.Groups[1].Value;
                    string operatorValue = match.Groups[2].Value;
                    string compareValue = match.Groups[3].Value;

                    // The first result with the code is used; a bare code is true just because a
                    // result for it exists.
                    var sampleResult = results.FirstOrDefault(r => r.PreReqCode.Equals(variable));
                    if (sampleResult != null)
                    {
                        if (!String.IsNullOrEmpty(operatorValue) && !String.IsNullOrEmpty(compareValue))
                        {
                            // A comparison that cannot be parsed throws from EvaluateCondition,
                            // outside the try below, so the exception leaves this method.
                            result = EvaluateCondition(sampleResult.PreReqResult, compareValue, operatorValue);
                        }
                        else
                        {
                            result = true;
                        }

                        resultsSnapshot.Add(sampleResult);
                    }

                    // Keyed by the condition text, so a repeated condition is stored as a single
                    // entry.
                    booleanSnapshot[variable + operatorValue + compareValue] = result;

                    // Each condition becomes a literal, so "(A>=50&&B)||C" ends up as
                    // "(true&&false)||true" before evaluation. Only the match's own text is
                    // replaced, so "A>=5" leaves a later "A>=50" alone.
                    formula = formula.Remove(match.Index + offset, match.Length).Insert(match.Index + offset, result.ToString().ToLower());
                    // In 'A>=50&&B', 'A>=50' (5 characters) becomes 'true' (4), so offset becomes
                    // -1 and B, matched at index 7, is found at 6.
                    offset += result.ToString().Length - match.Length;
                }

                try
                {
                    // The pattern lets only true, false and the characters ( ) ! & | ^ = through
                    // to the script, so any other leftover text makes the result false without
                    // running it; a script error is caught as false too, and .Result blocks until
                    // evaluation ends.
                    satisfied = Regex.IsMatch(formula, @"^(true|false|[()!&|^=])*$")
                        && CSharpScript.EvaluateAsync<bool>(formula).Result;
                }
                catch
                {
                    satisfied = false;
                }
            }

            return (satisfied, booleanSnapshot, resultsSnapshot);
        }

        /// <summary>
        /// Validates one result value for a code and reports whether it is numeric. Numbers must
        /// lie in 0-100 and letters must be A-E with an optional + or -. Subjects, looked up by the
        /// upper-cased code, can also require numeric (true) or letters (false). Any error is
        /// thrown as a CoreException with comma-joined messages, so a normal return always carries
        /// an empty list. Example: '105' for MATH throws 'MATH value must be 0-100'.
        /// </summary>
        public static (bool resultType, IList<string> errorList) CheckResultByNumeric(string result, string code, Dictionary<string, bool> subjects = null)
        {
            var errorList = new List<string>();

            if (decimal.TryParse(result, out decimal numericValue))
            {
                if (numericValue > 100 || numericValue < 0)
                {
                    errorList.Add(string.Format("{0} value must be {1}", code, String.Join("-", 0, 100)));
                }

                if (subjects != null && subjects.ContainsKey(code.ToUpper()) && !subjects[code.ToUpper()])
                {
                    errorList.Add(string.Format("{0} value must be {1}", code, "LETTERS"));
                }

                if (errorList.Count > 0)
                    throw new CoreException(string.Join(',', errorList));

                return (true, errorList);
            }

            // Non-numeric values are upper-cased before the grade check, so 'b+' passes.
            if (!Regex.IsMatch(result.ToUpper(), @"^[A-E][+-]?$"))
            {
                errorList.Add(string.Format("{0} value must be {1}", code, String.Join(", ", GradeHelper.GetValidGrades())));
            }

            if (subjects != null && subjects.ContainsKey(code.ToUpper()) && subjects[code.ToUpper()])
            {
                errorList.Add(string.Format("{0} value must be {1}", code, "NUMERIC"));
            }

            if (errorList.Count > 0)
                throw new CoreException(string.Join(',', errorList));

            return (false, errorList);
        }

        /// <summary>
        /// Collects the codes on the left of comparisons such as 'MATH&gt;=50' or 'ENG&gt;B+'
        /// across all formulas; bare codes and conditions with spaces around the operator are not
        /// matched, and duplicates collapse in the set.
        /// </summary>
        public static HashSet<string> SelectCodeForFormulas(IEnumerable<string> formulas)
        {
            var pattern = new Regex(@"(\w+)([><][=]?)(\d+|[A-Z][+-]?)");
            var responseCodeSet = new HashSet<string>();

            foreach (string formula in formulas)
            {
                MatchCollection matches = pattern.Matches(formula);
                responseCodeSet.UnionWith(matches.Select(x => x.Groups[1].Value));
            }
            return responseCodeSet;
        }

        /// <summary>
        /// Rejects a code that parses as a decimal, such as '101' or '1.5', by throwing a
        /// CoreException; names like 'A1' or '1A' return true.
        /// </summary>
        public static bool CheckCodeName(string code)
        {
            if (decimal.TryParse(code, out decimal result))
            {
                throw new CoreException("The name must consist of either letters or a combination of letters and numbers.");
            }

            return true;
        }

        /// <summary>
        /// Compares a stored result (left) with a formula value (right) using op. The single &amp;
        /// makes both TryParse calls run, so both numbers are assigned. Only when neither side is a
        /// number are they read as Grade names and compared by the enum's integer values, and an
        /// unknown grade name throws. Any operator text other than the six listed, such as a single
        /// '=', compares as false.
        /// </summary>
        private static bool EvaluateCondition(string left, string right, string op)
        {
            try
            {
                // Try parsing as numbers first
                if (!double.TryParse(left, out var leftNum) & !double.TryParse(right, out var rightNum))
                {
                    // If parsing as numbers fails, try parsing as grades
                    if (Enum.TryParse(NormalizeEnumName(left), out Grade leftGrade) &&
                        Enum.TryParse(NormalizeEnumName(right), out Grade rightGrade))
                    {
                        leftNum = (int)leftGrade;
                        rightNum = (int)rightGrade;
                    }
                    else
                    {
                        throw new Exception();
                    }
                }

                // Perform comparison based on operator
                return op switch
                {
                    ">=" => leftNum >= rightNum,
                    "<=" => leftNum <= rightNum,
                    ">" => leftNum > rightNum,
                    "<" => leftNum < rightNum,
                    "==" => leftNum == rightNum,
                    "!=" => leftNum != rightNum,
                    _ => false, // Invalid operator
                };
            }
            catch (Exception)
            {
                //* Invalid operation
                throw;
            }
        }

        /// <summary>
        /// Turns a grade like 'B+' into 'B_Plus' and 'C-' into 'C_Minus', so that it can be parsed
        /// by Grade member name.
        /// </summary>
        private static string NormalizeEnumName(string input)
        {
            return input.Replace("+", "_Plus").Replace("-", "_Minus");
        }
    }
}
