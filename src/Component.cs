using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Symbolics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Peltania.Electronics
{
    /// <summary>
    /// The XmlInclude list lets XmlSerializer write and read these derived types where a Component
    /// is declared.
    /// </summary>
    [XmlInclude(typeof(FreeNode))]
    [XmlInclude(typeof(PDKItem))]
    [XmlInclude(typeof(DataItem))]
    [XmlInclude(typeof(TL))]
    [XmlInclude(typeof(Port))]
    public class Component : ElectronicObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Sticky flag: the Modified getter ORs every attribute's own flag into it, so it stays
        /// true until Modified is set to false.
        /// </summary>
        protected bool modified;
        bool isTuned;
        /// <summary>
        /// Starts at -1 in the constructor; this class only stores and announces it.
        /// </summary>
        int firstNodeIndex;
        protected int lastSelectedAttributeIndexField;
        /// <summary>
        /// Cache rebuilt on every read of SParaValue, so a grid assigned through the setter is
        /// replaced at the next read.
        /// </summary>
        protected string[][] sparaValue;
        /// <summary>
        /// Grid of format strings whose {n} placeholders refer to attribute n in list order;
        /// SParaValue fills it.
        /// </summary>
        protected string[][] sparaExpression;
        /// <summary>
        /// Y-matrix counterpart of sparaExpression; CalculateYMatrixValue and CalculateYMatrix
        /// replace it with an empty grid when the part has no attributes and is not named freeNode.
        /// </summary>
        protected string[][] yMatrixExpression;
        protected bool isFormulaSetResolved;

        /// <summary>
        /// Each array is a group of node indexes in the original node order; a non-empty list makes
        /// Calculate(f) build and reduce the numeric matrix.
        /// </summary>
        List<int[]> shortedNodes;

        /// <summary>
        /// Numeric Y-matrix at the last frequency given to CalculateYMatrix, then reordered and
        /// shrunk by TranslateYMatrix.
        /// </summary>
        protected Matrix<Complex> yMatrix;
        /// <summary>
        /// Y-matrix cells as text after attribute values and, when variables exist, variable values
        /// have been substituted.
        /// </summary>
        protected string[][] yMatrixValue;
        /// <summary>
        /// Text form of the reordered and shrunk yMatrix, written only by TranslateYMatrix.
        /// </summary>
        protected string[][] yMatrixMapValue;

        /// <summary>
        /// Name-to-value table that attribute expressions are evaluated against; SetVariables
        /// rebuilds it from the built-ins plus the schematic's variables.
        /// </summary>
        protected Dictionary<string, FloatingPoint> schematicVariables;

        private ObservableCollection<Attribute> attributesField;
        private ObservableCollection<VariableFormula> variablesField;

        [XmlIgnore]
        public bool Modified { get { foreach (Attribute a in attributesField) { modified |= a.Modified; }
                return modified; }
            // Setting false also clears every attribute's flag, even when the field was already
            // false; otherwise the getter would raise it again at once.
            set { if (!modified.Equals(value)) { modified = value; OnPropertyChanged("Modified"); } if (!modified) { foreach (Attribute a in attributesField) { a.Modified = false; } } } }
        [XmlIgnore]
        public bool IsTuned { get { return isTuned; }
            set { if (!isTuned.Equals(value)) { isTuned = value; OnPropertyChanged("IsTuned"); } } }
        [XmlIgnore]
        public int FirstNodeIndex { get { return firstNodeIndex; }
            set { if (!firstNodeIndex.Equals(value)) { firstNodeIndex = value; OnPropertyChanged("FirstNodeIndex"); } } }
        /// <summary>
        /// Unlike the flags around it, this property has no XmlIgnore, so XmlSerializer saves it
        /// with the part.
        /// </summary>
        public int LastSelectedAttributeIndex
        {
            get { return lastSelectedAttributeIndexField; }
            set { if (!lastSelectedAttributeIndexField.Equals(value)) { lastSelectedAttributeIndexField = value; OnPropertyChanged("LastSelectedAttributeIndex"); } } }

        [XmlIgnore]
        public string[][] SParaValue
        {
            // Arrays compare by reference here, so assigning the same array again raises no
            // notification while an equal copy does.
            set { if (sparaValue != null) { if (!sparaValue.Equals(value)) { sparaValue = value; OnPropertyChanged("SParaValue"); } } else { sparaValue = value; OnPropertyChanged("SParaValue"); } }
            get
            {
                // Holds one string per attribute, in attribute order, so placeholder {i} in a cell
                // takes attribute i.
                List<string> v = new List<string>();
                if(schematicVariables == null)
                {
                    // Null and empty are both handled by loading the built-ins, so expressions at
                    // least see those names.
                    schematicVariables = ExpressionHelper.GetBuildInVariables();
                }
                if (schematicVariables.Count==0)
                {
                    schematicVariables = ExpressionHelper.GetBuildInVariables();
                }

                foreach (Attribute a in attributesField)
                {
                    if (!string.IsNullOrEmpty(a.Expression))
                    {
                        // An expression that fails to parse or evaluate leaves zero here and is
                        // formatted as zero, with no error raised.
                        FloatingPoint result = 0.0;
                        try
                        {
                            Expression parsed = Infix.ParseOrThrow(a.Expression);
                            result = Evaluate.Evaluate(schematicVariables, parsed);
                        }
                        catch (Exception ex)
                        {

                        }
                        v.Add(ExpressionHelper.ComplexToString(result.ComplexValue));
                    }
                    else
                    {
                        v.Add(ExpressionHelper.ComplexToString(a.Value));
                    }
                }
                // The result has the same shape as sparaExpression.
                int rowCount = StringMatrix.GetRowCount(sparaExpression);
                int colCount = StringMatrix.GetColumnCount(sparaExpression);
                sparaValue = StringMatrix.Initial(rowCount, colCount);

                for (int row = 0; row < rowCount; row++)
                    for (int col = 0; col < colCount; col++)
                        sparaValue[row][col] = NormalizeExpression(string.Format(sparaExpression[row][col], v.ToArray()));
                return sparaValue;
            }
        }

        /// <summary>
        /// Saved with the part, unlike the computed grids; Clone copies it cell by cell, and its
        /// placeholders must stay below the attribute count.
        /// </summary>
        public string[][] SParaExpression
        {
            set { if (sparaExpression != null) { if (!sparaExpression.Equals(value)) { sparaExpression = value; OnPropertyChanged("SParaExpression"); } } else { sparaExpression = value; OnPropertyChanged("SParaExpression"); } }
            get { return sparaExpression; }
        }
        public string[][] YMatrixExpression
        {
            set { if (yMatrixExpression != null) { if (!yMatrixExpression.Equals(value)) { yMatrixExpression = value; OnPropertyChanged("YMatrixExpression"); } } else { yMatrixExpression = value; OnPropertyChanged("YMatrixExpression"); } }
            get { return yMatrixExpression; }
        }
        [XmlIgnore]
        public bool IsFormulaSetResolved
        {
            get {
                // A pending modification always reads as unresolved: the field is forced to false
                // without a PropertyChanged notification, and Modified itself may turn true during
                // this read.
                if (Modified)
                    isFormulaSetResolved = false;
                return isFormulaSetResolved; }
            set { if (!isFormulaSetResolved.Equals(value)) { isFormulaSetResolved = value; OnPropertyChanged("IsFormulaSetResolved"); } }
        }

        [XmlIgnore]
        public List<int[]> ShortedNodes
        {
            get { return shortedNodes; }
            set { shortedNodes = value; }
        }
        [XmlIgnore]
        public Matrix<Complex> YMatrix
        {
            get { return yMatrix; }
        }
        [XmlIgnore]
        public string[][] YMatrixValue
        {
            get { return yMatrixValue; }
        }
        [XmlIgnore]
        public string[][] YMatrixMapValue
        {
            get { return yMatrixMapValue; }
        }

        // --------------------------------------------------------------------
        // Constructor
        // --------------------------------------------------------------------
        public Component()
            : base()
        {
            firstNodeIndex = -1;
            lastSelectedAttributeIndexField = 0;
            variablesField = new ObservableCollection<VariableFormula>();
            attributesField = new ObservableCollection<Attribute>();
            sparaExpression = StringMatrix.MatrixCreate(0, 0);
            yMatrixExpression = StringMatrix.MatrixCreate(0, 0);
            yMatrixValue = StringMatrix.MatrixCreate(0, 0);
            yMatrixMapValue = StringMatrix.MatrixCreate(0, 0);
            shortedNodes = new List<int[]>();
            isTuned = false;
            modified = false;
            // An empty table, not null: SParaValue and ConvertAttributesToString treat empty as a
            // cue to load the built-ins, while the Y-matrix methods evaluate against it as it is
            // until SetVariables runs.
            schematicVariables = new Dictionary<string, FloatingPoint>();
        }

        // --------------------------------------------------------------------
        // Method
        // --------------------------------------------------------------------
        public override string ToString()
        {
            // Builds "[Label:value unit,value unit]" with each value and unit joined directly and
            // attributes separated by commas; a part without attributes gives "[Label:]".
            string result = string.Empty;
            foreach (Attribute a in attributesField)
            {
                if (result.Length > 0)
                    result += ",";
                result += a.Value.ToString() + a.Uom.Unit;
            }
            return string.Format("[{0}:{1}]", Label, result);
        }

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so a Port never equals a plain Component with
            // the same attributes.
            if (!obj.GetType().Equals(GetType()))
                return false;
            // DataItemBase instances defer entirely to the base comparison, skipping the attribute
            // check.
            if (obj is DataItemBase dataItemBase)
            {
                return base.Equals(dataItemBase);
            }
            else if (obj is Component component)
            {
                // Attributes are compared pairwise in list order, so the same attributes in a
                // different order compare unequal.
                if (component.Attributes.Count != attributesField.Count)
                {
                    return false;
                }
                for (int i = 0; i < attributesField.Count; i++)
                {
                    Attribute s = component.Attributes[i];
                    if (!attributesField[i].Equals(s))
                        return false;
                }
                return true;
            }
            else
                return base.Equals(obj);
        }

        public override ElectronicObject Clone()
        {
            // The first matching type test picks the clone's type, so TLConnect is checked ahead
            // of TL; any other subclass is cloned as a plain Component.
            Component clone = new Component();
            if (this is Port)
                clone = new Port();
            else if (this is PDKItem)
                clone = new PDKItem();
            else if (this is DataItem)
                clone = new DataItem();
            else if (this is TLConnect)
                clone = new TLConnect();
            else if (this is TL)
                clone = new TL();
            else if (this is FreeNode)
                clone = new FreeNode();
            clone.Abbreviation = Abbreviation;
            foreach (VariableFormula v in variablesField)
            {
                // Each variable gets a new VariableFormula carrying name, complex value and
                // formula, so adding to the clone's list leaves this part's list as it is.
                VariableFormula cloneVariable = new VariableFormula(v.Variable, v.ComplexValue, v.Formula);
                clone.Variables.Add(cloneVariable);
            }
            foreach (Attribute a in attributesField)
            {
                Attribute cloneAttribute = new Attribute();
                cloneAttribute.Name = a.Name;
                cloneAttribute.Uom = a.Uom;
                cloneAttribute.Display = a.Display;
                // A displayed attribute copies the flag; otherwise the choice is left to
                // IsPrimaryDisplay with this part's abbreviation.
                if (a.IsDisplay)
                {
                    cloneAttribute.IsDisplay = a.IsDisplay;
                }
                else
                {
                    cloneAttribute.IsPrimaryDisplay(Abbreviation);
                }
                // The conditional formula is rebuilt from its three strings into a new object for
                // the clone.
                cloneAttribute.Formula = new ConditionalExpression() { Condition = a.Formula.Condition, Expression = a.Formula.Expression, NegateExpression = a.Formula.NegateExpression };
                foreach (VariableFormula v in a.Variables)
                {
                    VariableFormula cloneVariable = new VariableFormula(v.Variable, v.ComplexValue, v.Formula);
                    cloneAttribute.Variables.Add(cloneVariable);
                }
                cloneAttribute.IsComplex = a.IsComplex;
                cloneAttribute.Value = a.Value;
                cloneAttribute.Expression = a.Expression;
                clone.Attributes.Add(cloneAttribute);
            }
            clone.Category = this.Category;
            // Guid is carried over unchanged, so the original and the clone share it.
            clone.Guid = Guid;
            clone.Label = Label;
            clone.Name = Name;
            // Node directions are appended one by one; TranslateYMatrix later uses this list to
            // reorder the matrix.
            foreach (double nodeDirection in NodeDirections)
            {
                clone.NodeDirections.Add(nodeDirection);
            }
            clone.Symbol = this.Symbol;
            clone.Icon = Icon;
            clone.Tag = Tag;
            clone.Value = Value;
            clone.BlockHeight = BlockHeight;
            clone.BlockWidth = BlockWidth;
            // Only the formula grids are copied; computed grids, the numeric matrix, shorted
            // nodes, schematic variables, FirstNodeIndex and IsTuned start from what the new
            // instance's constructor sets.
            var rowCount = StringMatrix.GetRowCount(sparaExpression);
            var colCount = StringMatrix.GetColumnCount(sparaExpression);
            // Cells are written into a new grid of the same shape, so later edits to either grid
            // stay apart.
            clone.SParaExpression = StringMatrix.MatrixCreate(rowCount, colCount);
            for (var row = 0; row < rowCount; row++)
                for (var col = 0; col < colCount; col++)
                    clone.SParaExpression[row][col] = sparaExpression[row][col];
            rowCount = StringMatrix.GetRowCount(yMatrixExpression);
            colCount = StringMatrix.GetColumnCount(yMatrixExpression);
            clone.YMatrixExpression = StringMatrix.MatrixCreate(rowCount, colCount);
            for (var row = 0; row < rowCount; row++)
                for (var col = 0; col < colCount; col++)
                    clone.YMatrixExpression[row][col] = yMatrixExpression[row][col];
            return clone;
        }

        public void SetVariables(List<Variable> variables)
        {
            // The table is rebuilt from the built-ins on each call, so names from an earlier call
            // are dropped; a name already present, built-in or earlier in the list, keeps its
            // first value, and null input leaves only the built-ins.
            schematicVariables = ExpressionHelper.GetBuildInVariables();
            if (variables != null)
            {
                foreach (Variable v in variables)
                {
                    if (!schematicVariables.ContainsKey(v.Name))
                    {
                        schematicVariables.Add(v.Name, v.Value);
                    }
                }
            }
        }


        protected string NormalizeExpression(string expression)
        {
            string result = expression;
            // Replacement is ordinal and case-sensitive anywhere in the text, e.g. "Sin(x)*Log(y)"
            // becomes "sin(x)*log(y)"; text inside longer words changes too, so "Cosh" becomes
            // "cosh".
            string[] functions = { "Tan", "Sin", "Cos", "Log" };
            foreach (string s in functions)
            {
                result = result.Replace(s, s.ToLower());
            }
            return result;
        }

        protected string[] ConvertAttributesToString()
        {
            if (schematicVariables == null)
            {
                schematicVariables = ExpressionHelper.GetBuildInVariables();
            }
            if (schematicVariables.Count == 0)
            {
                schematicVariables = ExpressionHelper.GetBuildInVariables();
            }

            // Entry i is the text of attribute i, so a formula's placeholder {i} picks it; an
            // expression that fails to parse or evaluate is written as zero.
            string[] result = new string[attributesField.Count];
            for (int i = 0; i < attributesField.Count; i++)
            {
                if (!string.IsNullOrEmpty(attributesField[i].Expression))
                {
                    FloatingPoint fp = 0.0;
                    try
                    {
                        Expression parsed = Infix.ParseOrThrow(attributesField[i].Expression);
                        fp = Evaluate.Evaluate(schematicVariables, parsed);
                    }
                    catch (Exception ex)
                    {

                    }
                    result[i] = ExpressionHelper.ComplexToString(fp.ComplexValue);
                }
                else
                {
                    result[i] = ExpressionHelper.ComplexToString(attributesField[i].Value);
                }
            }
            return result;
        }

        protected string GetExpression(ConditionalExpression expression, Dictionary<string, FloatingPoint> variables)
        {
            // Renders every attribute to text against schematicVariables first, then picks the
            // branch with those strings.
            return GetExpression(expression, ConvertAttributesToString(), variables);
        }

        protected string GetExpression(ConditionalExpression expression, string[] values, Dictionary<string, FloatingPoint> variables)
        {
            // Picks between Expression and NegateExpression. Condition is read as three tokens
            // split on single spaces, operand, operator, number, so the operand cannot hold spaces
            // and a missing token throws. Example: "{0} >= 2" with values[0] "3" gives operand
            // "3", number 2, and |3| >= 2, so Expression is returned.
            string result = expression.Expression;

            try
            {
                // With no condition the plain Expression is returned unchanged.
                if (!string.IsNullOrEmpty(expression.Condition))
                {
                    string[] conditionString = expression.Condition.Split(' ');
                    // The operand's placeholders are filled from the attribute strings before it
                    // is evaluated.
                    string condition = string.Format(conditionString[0].Trim(), values);
                    // Parsed with the invariant culture, as the formulas are written with a
                    // decimal point whatever the machine settings.
                    double value = System.Convert.ToDouble(conditionString[2].Trim(), System.Globalization.CultureInfo.InvariantCulture);
                    FloatingPoint operandValue = ExpressionHelper.Evaluate(variables, condition);
                    // An undefined or infinite operand counts as true: the positive expression is
                    // returned.
                    if(ExpressionHelper.IsUndefinedOrInfinity(operandValue))
                    {
                        return expression.Expression;
                    }
                    // All comparisons use the magnitude of the complex operand, so -3 passes ">
                    // 2"; an unknown operator is treated as "=".
                    switch (conditionString[1].Trim())
                    {
                        case "<":
                            return System.Numerics.Complex.Abs(operandValue.ComplexValue) < value ? expression.Expression : expression.NegateExpression;
                        case ">":
                            return System.Numerics.Complex.Abs(operandValue.ComplexValue) > value ? expression.Expression : expression.NegateExpression;
                        case "=":
                            // Equality is exact on doubles, so the computed magnitude must match
                            // the number exactly.
                            return System.Numerics.Complex.Abs(operandValue.ComplexValue) == value ? expression.Expression : expression.NegateExpression;
                        case "<=":
                            return System.Numerics.Complex.Abs(operandValue.ComplexValue) <= value ? expression.Expression : expression.NegateExpression;
                        case ">=":
                            return System.Numerics.Complex.Abs(operandValue.ComplexValue) >= value ? expression.Expression : expression.NegateExpression;
                        default:
                            return System.Numerics.Complex.Abs(operandValue.ComplexValue) == value ? expression.Expression : expression.NegateExpression;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse, format or index error is passed on to the caller.
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Evaluates the part's variables at frequency f in list order and returns the table they
        /// were evaluated in; each result is added or overwritten under its name, so a formula can
        /// use f, the built-ins and variables above it in the list.
        /// </summary>
        public Dictionary<string, FloatingPoint> EvaluateVariables(double f)
        {
            // With no variables the table is empty, without built-ins or f.
            if (variablesField.Count == 0)
            {
                return new Dictionary<string, FloatingPoint>();
            }
            Dictionary<string, FloatingPoint> variables = ExpressionHelper.GetBuildInVariables();
            // f is added only when the built-ins lack it, so a built-in f would take the place of
            // the argument.
            if (!variables.ContainsKey("f"))
            {
                variables.Add("f", f);
            }
            for (int i = 0; i < variablesField.Count; i++)
            {
                VariableFormula vf = variablesField[i];
                FloatingPoint result = 0.0;
                // No formula, or one with an empty expression, uses the stored complex value
                // unchanged.
                if (vf.Formula == null)
                {
                    result = vf.ComplexValue;
                }
                else if (string.IsNullOrEmpty(vf.Formula.Expression))
                {
                    result = vf.ComplexValue;
                }
                else
                {
                    // The branch is chosen with attribute strings evaluated against
                    // schematicVariables, but the chosen text is filled below with strings
                    // evaluated against the built-ins only.
                    var rawExpression = GetExpression(vf.Formula, variables);
                    var values = new string[attributesField.Count];
                    for (var j = 0; j < attributesField.Count; j++)
                    {
                        if (!string.IsNullOrEmpty(attributesField[j].Expression))
                        {
                            FloatingPoint fp = 0.0;
                            try
                            {
                                Expression parsed = Infix.ParseOrThrow(attributesField[j].Expression);
                                fp = Evaluate.Evaluate(ExpressionHelper.GetBuildInVariables(), parsed);
                            }
                            catch (Exception ex)
                            {

                            }
                            values[j] = ExpressionHelper.ComplexToString(fp.ComplexValue);
                        }
                        else
                        {
                            values[j] = ExpressionHelper.ComplexToString(attributesField[j].Value);
                        }
                    }
                    rawExpression = string.Format(rawExpression, values);
                    var valueResult = ExpressionHelper.Evaluate(variables, rawExpression);
                    // On an undefined or infinite result the variable's stored values stay as they
                    // were, while zero is entered in the table.
                    if (!ExpressionHelper.IsUndefinedOrInfinity(valueResult))
                    {
                        result = valueResult.ComplexValue;
                        // Value keeps the magnitude and ComplexValue the full number, e.g. 3+4i
                        // stores 5 and 3+4i.
                        variablesField[i].Value = System.Numerics.Complex.Abs(result.ComplexValue);
                        variablesField[i].ComplexValue = result.ComplexValue;
                    }
                }
                if (variables.ContainsKey(vf.Variable))
                {
                    variables[vf.Variable] = result;
                }
                else
                {
                    variables.Add(vf.Variable, result);
                }
            }
            return variables;
        }
        /// <summary>
        /// Fills yMatrixValue with text only, without the numeric matrix; Calculate(f) uses it when
        /// no nodes are shorted.
        /// </summary>
        protected void CalculateYMatrixValue(double f)
        {
            // A part with no attributes, unless named freeNode, has all three Y grids cleared, the
            // formula grid included, so later calls also produce nothing until YMatrixExpression
            // is set again.
            if (attributesField.Count == 0 && Name != "freeNode")
            {
                yMatrixExpression = StringMatrix.MatrixCreate(0, 0);
                yMatrixValue = StringMatrix.MatrixCreate(0, 0);
                yMatrixMapValue = StringMatrix.MatrixCreate(0, 0);
                return;
            }
            List<string> v = new List<string>();
            foreach (Attribute a in attributesField)
            {
                if (!string.IsNullOrEmpty(a.Expression))
                {
                    FloatingPoint result = 0.0;
                    try
                    {
                        Expression parsed = Infix.ParseOrThrow(a.Expression);
                        // Evaluated against schematicVariables as it stands; unlike SParaValue
                        // this method does not load the built-ins into an empty table.
                        result = Evaluate.Evaluate(schematicVariables, parsed);
                    }
                    catch(Exception ex)
                    {

                    }
                    v.Add(ExpressionHelper.ComplexToString(result.ComplexValue));
                }
                else
                {
                    v.Add(ExpressionHelper.ComplexToString(a.Value));
                }
            }

            int rowCount = StringMatrix.GetRowCount(yMatrixExpression);
            int colCount = StringMatrix.GetColumnCount(yMatrixExpression);
            yMatrixValue = StringMatrix.MatrixCreate(rowCount, colCount);
            for (int row = 0; row < rowCount; row++)
                for (int col = 0; col < colCount; col++)
                    yMatrixValue[row][col] = NormalizeExpression(string.Format(yMatrixExpression[row][col], v.ToArray()));

            // Without variables the formatted cells stay as plain text and are not parsed.
            if (variablesField.Count > 0)
            {
                Dictionary<string, FloatingPoint> variables = ExpressionHelper.GetBuildInVariables();
                variables.Add("f", f);
                for (int i = 0; i < variablesField.Count; i++)
                {
                    // Same evaluation as EvaluateVariables; writing back each variable's Value and
                    // ComplexValue matters because ReplaceVariable reads ComplexValue afterwards.
                    VariableFormula vf = variablesField[i];
                    FloatingPoint result = 0.0;
                    if (vf.Formula == null)
                    {
                        result = vf.ComplexValue;
                    }
                    else if (string.IsNullOrEmpty(vf.Formula.Expression))
                    {
                        result = vf.ComplexValue;
                    }
                    else
                    {
                        var rawExpression = GetExpression(vf.Formula, variables);
                        var values = new string[attributesField.Count];
                        for (var j = 0; j < attributesField.Count; j++)
                        {
                            if (!string.IsNullOrEmpty(attributesField[j].Expression))
                            {
                                FloatingPoint fp = 0.0;
                                try
                                {
                                    Expression parsed = Infix.ParseOrThrow(attributesField[j].Expression);
                                    fp = Evaluate.Evaluate(ExpressionHelper.GetBuildInVariables(), parsed);
                                }
                                catch (Exception ex)
                                {

                                }
                                values[j] = ExpressionHelper.ComplexToString(fp.ComplexValue);
                            }
                            else
                            {
                                values[j] = ExpressionHelper.ComplexToString(attributesField[j].Value);
                            }
                        }
                        rawExpression = string.Format(rawExpression, values);
                        var valueResult = ExpressionHelper.Evaluate(variables, rawExpression);
                        if (!ExpressionHelper.IsUndefinedOrInfinity(valueResult))
                        {
                            result = valueResult.ComplexValue;
                            variablesField[i].Value = System.Numerics.Complex.Abs(result.ComplexValue);
                            variablesField[i].ComplexValue = result.ComplexValue;
                        }
                    }
                    if (variables.ContainsKey(vf.Variable))
                    {
                        variables[vf.Variable] = result;
                    }
                    else
                    {
                        variables.Add(vf.Variable, result);
                    }
                }

                //en masse
                for (int row = 0; row < rowCount; row++)
                    for (int col = 0; col < colCount; col++)
                    {
                        // Each cell has variable names replaced by their complex values, then is
                        // parsed and rewritten in strict infix form; a cell that fails to parse
                        // throws out of this method, leaving earlier cells already rewritten.
                        Expression e = Infix.ParseOrThrow(ReplaceVariable(yMatrixValue[row][col]));
                        yMatrixValue[row][col] = Infix.FormatStrict(e);
                    }
            }
        }

        /// <summary>
        /// Replaces names of this part's variables in the text with their current ComplexValue,
        /// written as text.
        /// </summary>
        private string ReplaceVariable(string expression)
        {
            string newExpression = expression;
            List<VariableFormula> v = Variables.ToList();
            // Sorted by name length, and the loop below runs from the end, so longer names are
            // replaced before shorter ones.
            v.Sort(delegate (VariableFormula x, VariableFormula y)
            {
                return x.Variable.Length.CompareTo(y.Variable.Length);
            });
            for (int i = v.Count - 1; i >= 0; i--)
            {
                // Tokens are Latin or Greek letters optionally followed by one or two digits; in
                // "abc123" the token is "abc12", so a name with three trailing digits never
                // matches.
                Regex variableRegex = new Regex(@"([A-Za-zΑ-Ωα-ω]+[0-9]{1,2})|([A-Za-zΑ-Ωα-ω]+)");
                // Matches come from the input text, not the partly replaced one, so a name is
                // replaced whenever it occurs in the input.
                MatchCollection matches = variableRegex.Matches(expression);

                foreach (Match match in matches)
                {
                    if (match.Success)
                    {
                        if (v[i].Variable.Equals(match.Value))
                        {
                            string value = ExpressionHelper.ComplexToString(v[i].ComplexValue);
                            // ReplaceIdentifier writes into the running text, so replacements for
                            // different names accumulate.
                            newExpression = ExpressionHelper.ReplaceIdentifier(newExpression, v[i].Variable, value);
                        }
                    }
                }
            }
            return newExpression;
        }

        public override void Calculate(double f)
        {
            // With shorted nodes the numeric matrix is built and then reduced; CalculateYMatrix
            // must run first because TranslateYMatrix reads yMatrix.
            if (shortedNodes.Count > 0)
            {
                CalculateYMatrix(f);
                TranslateYMatrix();
            }
            else
            {
                CalculateYMatrixValue(f);
            }
        }

        /// <summary>
        /// Same text steps as CalculateYMatrixValue, except that variables are always evaluated and
        /// every cell is also evaluated at f into yMatrix.
        /// </summary>
        public void CalculateYMatrix(double f)
        {
            if (attributesField.Count == 0 && Name != "freeNode")
            {
                yMatrixExpression = StringMatrix.MatrixCreate(0, 0);
                yMatrixValue = StringMatrix.MatrixCreate(0, 0);
                yMatrixMapValue = StringMatrix.MatrixCreate(0, 0);
                return;
            }
            List<string> v = new List<string>();
            foreach (Attribute a in attributesField)
            {
                if (!string.IsNullOrEmpty(a.Expression))
                {
                    FloatingPoint result = 0.0;
                    try
                    {
                        Expression parsed = Infix.ParseOrThrow(a.Expression);
                        result = Evaluate.Evaluate(schematicVariables, parsed);
                    }
                    catch (Exception ex)
                    {

                    }
                    v.Add(ExpressionHelper.ComplexToString(result.ComplexValue));
                }
                else
                {
                    v.Add(ExpressionHelper.ComplexToString(a.Value));
                }
            }
            int rowCount = StringMatrix.GetRowCount(yMatrixExpression);
            int colCount = StringMatrix.GetColumnCount(yMatrixExpression);
            yMatrixValue = StringMatrix.MatrixCreate(rowCount, colCount);
            for (int row = 0; row < rowCount; row++)
                for (int col = 0; col < colCount; col++)
                    yMatrixValue[row][col] = NormalizeExpression(string.Format(yMatrixExpression[row][col], v.ToArray()));
            // Evaluate nested formulas.

            Dictionary<string, FloatingPoint> variables = ExpressionHelper.GetBuildInVariables();
            variables.Add("f", f);
            for (int i = 0; i < variablesField.Count; i++)
            {
                VariableFormula vf = variablesField[i];
                FloatingPoint result = 0.0;
                if (vf.Formula == null)
                {
                    result = vf.ComplexValue;
                }
                else if (string.IsNullOrEmpty(vf.Formula.Expression))
                {
                    result = vf.ComplexValue;
                }
                else
                {
                    var rawExpression = GetExpression(vf.Formula, variables);
                    var values = new string[attributesField.Count];
                    for (var j = 0; j < attributesField.Count; j++)
                    {

                        if (!string.IsNullOrEmpty(attributesField[j].Expression))
                        {
                            FloatingPoint fp = 0.0;
                            try
                            {
                                Expression parsed = Infix.ParseOrThrow(attributesField[j].Expression);
                                fp = Evaluate.Evaluate(ExpressionHelper.GetBuildInVariables(), parsed);
                            }
                            catch (Exception ex)
                            {

                            }
                            values[j] = ExpressionHelper.ComplexToString(fp.ComplexValue);
                        }
                        else
                        {
                            values[j] = ExpressionHelper.ComplexToString(attributesField[j].Value);
                        }
                    }
                    rawExpression = string.Format(rawExpression, values);
                    var valueResult = ExpressionHelper.Evaluate(variables, rawExpression);
                    if (!ExpressionHelper.IsUndefinedOrInfinity(valueResult))
                    {
                        result = valueResult.ComplexValue;
                        variablesField[i].Value = System.Numerics.Complex.Abs(result.ComplexValue);
                        variablesField[i].ComplexValue = result.ComplexValue;
                    }
                }
                if (variables.ContainsKey(vf.Variable))
                {
                    variables[vf.Variable] = result;
                }
                else
                {
                    variables.Add(vf.Variable, result);
                }
            }

            // Allocated with the same size as the expression matrix, and filled with the value of
            // each cell at f.
            yMatrix = Matrix<Complex>.Build.Dense(rowCount, colCount);

            for (int row = 0; row < rowCount; row++)
                for (int col = 0; col < colCount; col++)
                {
                    Expression e = Infix.ParseOrThrow(ReplaceVariable(yMatrixValue[row][col]));
                    yMatrixValue[row][col] = Infix.FormatStrict(e);
                    // The numeric entry comes from the rewritten text of the same cell, evaluated
                    // by ExpressionHelper.EvaluateExpression at f.
                    yMatrix[row, col] = ExpressionHelper.EvaluateExpression(yMatrixValue[row][col], f);
                }
        }

        /// <summary>
        /// Reorders yMatrix from the rotated direction order to the order of NodeDirections, shifts
        /// the shorted groups by the same rotation, reduces the matrix by the first group and
        /// stores its text in yMatrixMapValue.
        /// </summary>
        protected void TranslateYMatrix()
        {
            int rowCount = yMatrix.RowCount;
            int colCount = yMatrix.ColumnCount;
            int numDirection = NodeDirections.Count;
            List<double> directions = new List<double>();
            foreach (double d in NodeDirections)
            {
                directions.Add(d);
            }
            // Fewer than two directions leaves yMatrix unreduced and yMatrixMapValue as an earlier
            // call left it.
            if (directions.Count < 2)
            {
                return;
            }
            // Rotates the directions until the first one is at least 180, counting the steps. For
            // example, [0, 90, 180, 270] becomes [180, 270, 0, 90] with offset 2. When every
            // direction is below 180, one full turn leaves the order as it was.
            int offset = 0;
            while (directions[0] < 180 && offset < directions.Count)
            {
                offset++;
                directions.Add(directions[0]);
                directions.RemoveAt(0);
            }
            // Maps each direction value to its original position; two equal directions make Add
            // throw, so directions must be distinct.
            Dictionary<double, int> directionIndex = new Dictionary<double, int>();
            for (int i = 0; i < NodeDirections.Count; i++)
            {
                directionIndex.Add(NodeDirections[i], i);
            }
            Matrix<Complex> newYMatrix = Matrix<Complex>.Build.Dense(rowCount, colCount);
            // Row i and column j of the computed matrix belong to the i-th and j-th rotated
            // directions. With the [180, 270, 0, 90] example, row 0 has direction 180, original
            // index 2, and column 1 has 270, index 3, so yMatrix[0, 1] moves to newYMatrix[2, 3];
            // the matrix may not be larger than the direction list.
            for (int i = 0; i < rowCount; i++)
            {
                double d = directions[i];
                int tidx = directionIndex[d];
                for (int j = 0; j < colCount; j++)
                {
                    d = directions[j];
                    int sidx = directionIndex[d];
                    newYMatrix[tidx, sidx] = yMatrix[i, j];
                }
            }
            yMatrix = newYMatrix;

            List<int[]> newShortedNodes = new List<int[]>();

            foreach (var s in shortedNodes)
            {
                var rotated = new int[s.Length];
                for (int i = 0; i < s.Length; i++)
                {
                    // Shorted indexes shift by the rotation offset, modulo the direction count:
                    // with offset 2 of 4, group [0, 1] becomes [2, 3].
                    rotated[i] = (s[i] + offset) % numDirection;
                }
                newShortedNodes.Add(rotated);
            }

            foreach (var s in newShortedNodes)
            {
                // The loop exits after one pass, so only the first shorted group shrinks the
                // matrix; an empty list leaves it as it is.
                yMatrix = CircuitManager.ShrinkMatrix(yMatrix, s);
                break;
            }

            rowCount = yMatrix.RowCount;
            colCount = yMatrix.ColumnCount;
            // Sized from the shrunk matrix, so it can have fewer rows and columns than
            // yMatrixValue.
            yMatrixMapValue = StringMatrix.MatrixCreate(rowCount, colCount);

            for (int row = 0; row < rowCount; row++)
                for (int col = 0; col < colCount; col++)
                    yMatrixMapValue[row][col] = Infix.Format(ExpressionHelper.ComplexToExpression(yMatrix[row, col]));
        }
        /// <summary>
        /// Focuses the attribute at index and clears every other one; an index outside the list,
        /// such as -1, clears all.
        /// </summary>
        public void SetFocus(int index)
        {
            for (int i = 0; i < attributesField.Count; i++)
            {
                attributesField[i].IsFocus = i == index ? true : false;
            }
        }

        /// <summary>
        /// Evaluates the expression of attribute index against schematicVariables and returns zero
        /// when it fails to parse or evaluate, or gives an undefined or infinite value.
        /// </summary>
        protected Complex EvaluateExpression(int index)
        {
            Complex result = Complex.Zero;
            string[] values = ConvertAttributesToString();
            Dictionary<string, FloatingPoint> variables = ExpressionHelper.GetBuildInVariables();
            if (!variables.ContainsKey("f"))
            {
                variables.Add("f", 1);
            }

            var rawExpression = attributesField[index].Expression;
            FloatingPoint fp = 0.0;
            try
            {
                Expression parsed = Infix.ParseOrThrow(rawExpression);
                fp = Evaluate.Evaluate(schematicVariables, parsed);
            }
            catch (Exception ex)
            {
                return result;
            }
            if (!ExpressionHelper.IsUndefinedOrInfinity(fp))
            {
                result = fp.ComplexValue;
            }
            return result;
        }

        /// <summary>
        /// Returns the value of attribute index after evaluating all variables with f fixed at 1,
        /// unless a built-in f exists. A formula expression is branched, filled with attribute
        /// strings and evaluated against the local table; a null expression keeps the stored value;
        /// otherwise the attribute's expression is evaluated against schematicVariables. Failed or
        /// undefined results give zero.
        /// </summary>
        protected Complex ResolveVariableFormula(int index)
        {
            Complex result = Complex.Zero;
            string[] values = ConvertAttributesToString();
            Dictionary<string, FloatingPoint> variables = ExpressionHelper.GetBuildInVariables();
            if (!variables.ContainsKey("f"))
            {
                variables.Add("f", 1);
            }

            // Evaluate variable first.
            for (int i = 0; i < variablesField.Count; i++)
            {
                VariableFormula vf = variablesField[i];

                FloatingPoint fp = 0.0;
                if (vf.Formula == null)
                {
                    fp = vf.ComplexValue;
                }
                else if (string.IsNullOrEmpty(vf.Formula.Expression))
                {
                    fp = vf.ComplexValue;
                }
                else
                {
                    // Unlike EvaluateVariables, variable formulas here are filled with attribute
                    // strings evaluated against schematicVariables.
                    string variableExpression = GetExpression(vf.Formula, variables);
                    variableExpression = string.Format(variableExpression, values);
                    var evaluated = ExpressionHelper.Evaluate(variables, variableExpression);
                    if (!ExpressionHelper.IsUndefinedOrInfinity(evaluated))
                    {
                        fp = evaluated.ComplexValue;
                        variablesField[i].Value = System.Numerics.Complex.Abs(fp.ComplexValue);  // for display
                        variablesField[i].ComplexValue = fp.ComplexValue;
                    }
                }
                if (variables.ContainsKey(vf.Variable))
                {
                    variables[vf.Variable] = fp;
                }
                else
                {
                    variables.Add(vf.Variable, fp);
                }
            }

            var rawExpression = attributesField[index].Expression;
            // A non-null formula expression takes precedence over the attribute's own expression.
            if (attributesField[index].Formula.Expression != null)
            {
                rawExpression = GetExpression(attributesField[index].Formula, values, variables);
                rawExpression = string.Format(rawExpression, values);
                FloatingPoint fp = 0.0;
                try
                {
                    Expression parsed = Infix.ParseOrThrow(rawExpression);
                    // Evaluated against the local table of built-ins, f and variables;
                    // schematicVariables is not consulted on this branch.
                    fp = Evaluate.Evaluate(variables, parsed);
                }
                catch (Exception ex)
                {

                }

                if (!ExpressionHelper.IsUndefinedOrInfinity(fp))
                {
                    result = fp.ComplexValue;
                }
            }
            else if (rawExpression == null)
            {
                // A plain value with neither formula nor expression is kept as it is.
                result = attributesField[index].Value;
            }
            else
            {
                FloatingPoint fp = 0.0;
                try
                {
                    Expression parsed = Infix.ParseOrThrow(rawExpression);
                    fp = Evaluate.Evaluate(schematicVariables, parsed);
                }
                catch (Exception ex)
                {

                }

                if (!ExpressionHelper.IsUndefinedOrInfinity(fp))
                {
                    result = fp.ComplexValue;
                }
            }
            return result;
        }

        /// <summary>
        /// Overwrites each attribute's Value in list order. Attribute strings are rebuilt on every
        /// call, so an attribute without an expression is seen by later attributes with its newly
        /// written value.
        /// </summary>
        public void Calculate()
        {
            for (int i = 0; i < attributesField.Count; i++)
            {
                attributesField[i].Value = ResolveVariableFormula(i);
            }
        }

        public ObservableCollection<Attribute> Attributes
        {
            // Replacing the list with another reference notifies; the Modified getter and every
            // evaluation method read whatever list is held at the time.
            set { if (attributesField != null) { if (!attributesField.Equals(value)) { attributesField = value; OnPropertyChanged("Attributes"); } } else { attributesField = value; OnPropertyChanged("Attributes"); } }
            get { return attributesField; }
        }
        public ObservableCollection<VariableFormula> Variables
        {
            set { if (variablesField != null) { if (!variablesField.Equals(value)) { variablesField = value; OnPropertyChanged("Variables"); } } else { variablesField = value; OnPropertyChanged("Variables"); } }
            get { return variablesField; }
        }

        /// <summary>
        /// Stands for the base event, so subscribers through the interface also get the
        /// notifications of the properties a part inherits, such as Label.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }
        /// <summary>
        /// Forwards to the base so the notification goes through the event shared with the base
        /// class.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }
    }
}
