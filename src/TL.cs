/*
 * Keeps a component's leading and trailing attributes consistent in both directions, and turns its
 * y-matrix expression templates into value strings. CanAnalysis gates the two-way solve: there
 * must be at least five attributes, ending in Z and EL, or in Ze, Zo and EL for MCLIN, SCLIN and
 * SSCLIN. When an edit is found, CalculateAt and Calculate() recompute the opposite end through
 * ResolveVariableFormula and write each result back with SetExpression; attribute 0 is only
 * re-evaluated, never solved. Calculate(f) fills the yMatrixExpression templates with attribute
 * values, resolves the part's variables in order, inlines them with ReplaceVariable and caches the
 * result behind isFormulaSetResolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Numerics;
using MathNet.Symbolics;
using Expression = MathNet.Symbolics.Expression;

namespace Peltania.Electronics
{
	/// <summary>
	/// Lets XmlSerializer accept TLConnect instances wherever a TL is declared.
	/// </summary>
	[XmlInclude(typeof(TLConnect))]
	public class TL : Component, INotifyPropertyChanged, ITL
	{
		/// <summary>
		/// Starts as an empty collection; the setter can replace it, including with null.
		/// </summary>
		private ObservableCollection<double> gapsField = new ObservableCollection<double>();
		public ObservableCollection<double> Gaps
		{
			get { return this.gapsField; }
			set
			{
				// Equals on an ObservableCollection is reference equality, so assigning the same
				// instance raises nothing, while a different collection with identical contents
				// still notifies; the null test only keeps Equals from being called on a null
				// field.
				if (this.gapsField != null)
				{
					if (!this.gapsField.Equals(value))
					{
						this.gapsField = value;
						this.OnPropertyChanged("Gaps");
					}
				}
				else
				{
					this.gapsField = value;
					this.OnPropertyChanged("Gaps");
				}
			}
		}

		#region Notification Property

		/// <summary>
		/// Stands for the base event, so handlers attached through a Component or interface
		/// reference receive the notifications raised by this class and by its bases.
		/// </summary>
		public new event PropertyChangedEventHandler PropertyChanged
		{
			add { base.PropertyChanged += value; }
			remove { base.PropertyChanged -= value; }
		}
		/// <summary>
		/// Hides the base raiser with a virtual one that forwards to it, so the Gaps and IsTuned
		/// setters raise through the same base event that the accessors above subscribe to.
		/// </summary>
		public new virtual void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
		}
		#endregion
		//end notification


		private bool isTuned = false;
		/// <summary>
		/// Not serialized, so a part read back from XML starts with IsTuned false; the setter
		/// notifies only on an actual change.
		/// </summary>
		[XmlIgnore]
		public bool IsTuned
		{
			get { return this.isTuned; }
			set
			{
				if (!this.isTuned.Equals(value))
				{
					this.isTuned = value;
					this.OnPropertyChanged("IsTuned");
				}
			}
		}


		public TL() : base()
		{

		}


		/// <summary>
		/// Gate for CalculateAt and Calculate(): true only when enough attributes exist and the
		/// last ones carry the expected names. Example: five attributes ending in Z, EL pass for
		/// any other abbreviation; seven ending in Ze, Zo, EL pass for "mclin", since the
		/// abbreviation is upper-cased first; four attributes of any names fail.
		/// </summary>
		public bool CanAnalysis()
		{
			bool result = true;
			if (Attributes.Count < 5)
			{
				return false;
			}
			// i is the count, so i - 1 is the last attribute; the five-attribute minimum keeps i -
			// 3 in range.
			int i = Attributes.Count;

			if (Abbreviation.ToUpper() == "MCLIN" || Abbreviation.ToUpper() == "SCLIN" || Abbreviation.ToUpper() == "SSCLIN")
			{
				if (Attributes[i - 3].Name != "Ze") result = false;
				if (Attributes[i - 2].Name != "Zo") result = false;
				if (Attributes[i - 1].Name != "EL") result = false;
			}
			else
			{
				if (Attributes[i - 2].Name != "Z") result = false;
				if (Attributes[i - 1].Name != "EL") result = false;
			}

			return result;
		}

		/// <summary>
		/// Computes the value of Attributes[index] from its formula, first resolving the
		/// attribute's own helper variables in list order. The table local holds the built-in
		/// variables plus this part's Variables by complex value; each helper is evaluated against
		/// it and written back into it, so a later helper or the final formula can use an earlier
		/// one. Returns the real part of the result, or 0.0 when parsing or evaluation fails or
		/// gives an undefined or infinite value.
		/// </summary>
		double ResolveVariableFormula(int index, string[] inputs)
		{
			double resultValue = 0.0;
			Dictionary<string, FloatingPoint> partVariables = new Dictionary<string, FloatingPoint>();
			foreach (var v in Variables)
			{
				FloatingPoint cValue = v.ComplexValue;
				partVariables.Add(v.Variable, cValue);
			}
			var local = ExpressionHelper.GetBuildInVariables();
			foreach (var l in partVariables)
			{
				local.Add(l.Key, l.Value);
			}
			// Formulas that mention f get 1.0 unless a built-in or part variable already defines
			// it; Calculate(double) supplies its own f instead.
			if (!local.ContainsKey("f"))
			{
				local.Add("f", 1.0);
			}
			foreach (var pair in Attributes[index].Variables)
			{
				FloatingPoint val = 0.0;
				if (pair.Formula == null)
				{
					val = pair.ComplexValue;
				}
				else if (string.IsNullOrEmpty(pair.Formula.Expression))
				{
					val = pair.ComplexValue;
				}
				else
				{

					// GetExpression receives the attribute strings and the table; string.Format
					// then turns each {n} placeholder into inputs[n], and an n past the end of
					// inputs makes Format throw here, outside the try.
					string newPairExpression = GetExpression(pair.Formula, inputs, local);
					newPairExpression = string.Format(newPairExpression, inputs);
					FloatingPoint varVal = FloatingPoint.Undef;
					try
					{
						varVal = ExpressionHelper.Evaluate(local, newPairExpression);
					}
					catch (Exception ex)
					{
					}

					// When the formula fails to parse, or its result is undefined or infinite, the
					// pair keeps val = 0 and its stored value is left untouched.
					if (!ExpressionHelper.IsUndefinedOrInfinity(varVal))
					{
						val = varVal.ComplexValue;
						pair.Value = Complex.Abs(val.ComplexValue);
						pair.ComplexValue = val.ComplexValue;
					}
				}
				// Overwrites rather than adds, so a helper named like a built-in or part variable
				// shadows it for the rest of this call; a helper whose formula failed goes in as
				// 0.
				if (local.ContainsKey(pair.Variable))
				{
					local[pair.Variable] = val;
				}
				else
				{
					local.Add(pair.Variable, val);
				}
			}

			string expression = Attributes[index].Expression;


			// A formula with an expression is evaluated against the table with the helpers;
			// otherwise the attribute's plain Expression text is evaluated against
			// schematicVariables alone, without the helpers or f.
			if (Attributes[index].Formula.Expression != null)
			{
				expression = GetExpression(Attributes[index].Formula, inputs, local);
				expression = string.Format(expression, inputs);

				FloatingPoint cvalue = 0.0;
				try
				{
					Expression expMath = Infix.ParseOrThrow(expression);
					cvalue = MathNet.Symbolics.Evaluate.Evaluate(local, expMath);
				}
				catch (Exception ex)
				{
				}

				if (!ExpressionHelper.IsUndefinedOrInfinity(cvalue))
				{
					// Only the real part is returned; any imaginary part of the result is dropped.
					resultValue = cvalue.ComplexValue.Real;
				}
			}
			else
			{
				FloatingPoint cvalue = 0.0;
				try
				{
					Expression expMath = Infix.ParseOrThrow(expression);
					cvalue = MathNet.Symbolics.Evaluate.Evaluate(schematicVariables, expMath);
				}
				catch (Exception ex)
				{
				}
				if (!ExpressionHelper.IsUndefinedOrInfinity(cvalue))
				{
					resultValue = cvalue.ComplexValue.Real;
				}
			}

			return resultValue;
		}

		/// <summary>
		/// Returns expression with each part variable that appears as a whole token replaced by the
		/// text of its ComplexValue. Tokens are found in the unchanged input, so text inserted by
		/// one substitution is never rescanned for another name.
		/// </summary>
		string ReplaceVariable(string expression)
		{
			string result = expression;
			var listVariable = Variables.ToList();
			// Sorting by ascending length and walking from the end visits longer names first; with
			// variables W and W2, W2 is substituted before W.
			listVariable.Sort((x, y) => x.Variable.Length.CompareTo(y.Variable.Length));

			for (int i = listVariable.Count - 1; i >= 0; i--)
			{
				// A token is a run of Latin or Greek letters with at most two trailing digits, so
				// a variable named x123 or one containing an underscore never equals a token and
				// is never substituted.
				Regex regex = new Regex(@"([A-Za-zΑ-Ωα-ω]+[0-9]{1,2})|([A-Za-zΑ-Ωα-ω]+)");
				foreach (Match item in regex.Matches(expression))
				{
					if (item.Success && listVariable[i].Variable.Equals(item.Value))
					{
						string newValue = ExpressionHelper.ComplexToString(listVariable[i].ComplexValue);
						// Each match of the name rewrites every whole occurrence of it in result.
						result = ExpressionHelper.ReplaceIdentifier(result, listVariable[i].Variable, newValue);
					}
				}
			}

			return result;
		}
		/// <summary>
		/// Writes a computed value back as the attribute's text. Every caller here passes a double,
		/// which converts to a Complex with zero imaginary part, so the prefixed real form from the
		/// next line is what gets stored.
		/// </summary>
		private void SetExpression(int index, Complex value)
		{
			string expression = Infix.Format(Infix.ParseOrThrow(ExpressionHelper.ComplexToString(value)));
			if (value.Imaginary == 0.0) expression = ExpressionHelper.ParseDoubleWithPrefix(value.Real);
			// Making OldExpression equal Expression marks the slot as unedited, so CalculateAt's
			// change test does not treat a computed slot as a new user edit.
			Attributes[index].OldExpression = expression;
			Attributes[index].Expression = expression;
		}

		/// <summary>
		/// Refreshes Attributes[index], then, for each focused attribute whose expression differs
		/// from OldExpression, solves one end of the list from the other. The direction follows
		/// lastSelectedAttributeIndexField, not the attribute found, so editing attribute 0 reuses
		/// the last direction. Example with five attributes: edit attribute 3, the index becomes 3
		/// and attributes 1 and 2 are solved; then edit attribute 0, the index stays 3 and 1 and 2
		/// are solved again.
		/// </summary>
		public void CalculateAt(int index)
		{
			// Runs before the CanAnalysis gate, so the value is refreshed even for parts that
			// cannot be solved.
			this.Attributes[index].Value = EvaluateExpression(index);
			if (!CanAnalysis())
			{
				return;
			}
			int attributeCount = Attributes.Count;
			// Built once from the attributes as they stand now; the re-evaluations inside the loop
			// do not refresh it.
			string[] inputs = ConvertAttributesToString();
			// Every count other than seven, such as six or eight, takes the five-attribute path
			// with slots counted from the end.
			switch (Attributes.Count)
			{
				case 5:
				default:
					for (int i = 0; i < Attributes.Count; i++)
					{
						if (Attributes[i].IsFocus && Attributes[i].Expression != Attributes[i].OldExpression)
						{
							if (i != 0)
							{
								this.lastSelectedAttributeIndexField = i;
							}
							switch (this.lastSelectedAttributeIndexField)
							{
								// Attribute 1 or 2 was edited: re-evaluate 0 to 2 and solve the
								// last two slots. No nonzero check precedes the solve here, unlike
								// the seven-attribute path.
								case 1:
								case 2:
									{
										Attributes[0].Value = EvaluateExpression(0);
										Attributes[1].Value = EvaluateExpression(1);
										Attributes[2].Value = EvaluateExpression(2);

										double resultValue = ResolveVariableFormula(attributeCount - 2, inputs);
										Attributes[attributeCount - 2].OldValue = resultValue;
										Attributes[attributeCount - 2].Value = resultValue;
										SetExpression(attributeCount - 2, resultValue);
										resultValue = ResolveVariableFormula(attributeCount - 1, inputs);
										Attributes[attributeCount - 1].OldValue = resultValue;
										Attributes[attributeCount - 1].Value = resultValue;
										SetExpression(attributeCount - 1, resultValue);
									}
									break;
								// A trailing slot was edited: re-evaluate attribute 0 and the last
								// two, then solve 1 and 2. A remembered index above 4 matches no
								// case and solves nothing.
								case 3:
								case 4:
									{
										Attributes[0].Value = EvaluateExpression(0);
										Attributes[attributeCount - 2].Value = EvaluateExpression(attributeCount - 2);
										Attributes[attributeCount - 1].Value = EvaluateExpression(attributeCount - 1);

										double resultValue = ResolveVariableFormula(1, inputs);
										Attributes[1].OldValue = resultValue;
										Attributes[1].Value = resultValue;
										SetExpression(1, resultValue);
										resultValue = ResolveVariableFormula(2, inputs);
										Attributes[2].OldValue = resultValue;
										Attributes[2].Value = resultValue;
										SetExpression(2, resultValue);
									}
									break;
							}
						}
					}
					break;
				// With seven attributes, 1 to 3 form the leading group and 4 to 6 the trailing
				// one.
				case 7:
					for (int i = 0; i < Attributes.Count; i++)
					{
						if (Attributes[i].IsFocus && Attributes[i].Expression != Attributes[i].OldExpression)
						{
							if (i != 0)
							{
								this.lastSelectedAttributeIndexField = i;
							}
							switch (this.lastSelectedAttributeIndexField)
							{
								case 1:
								case 2:
								case 3:
									{
										Attributes[0].Value = EvaluateExpression(0);
										Attributes[1].Value = EvaluateExpression(1);
										Attributes[2].Value = EvaluateExpression(2);
										Attributes[3].Value = EvaluateExpression(3);

										// Solves only when attributes 0 to 3 all have nonzero
										// magnitude, so a zero or failed leading value leaves the
										// trailing three as they are.
										if (Complex.Abs(Attributes[0].Value) > 0 && Complex.Abs(Attributes[1].Value) > 0 && Complex.Abs(Attributes[2].Value) > 0 && Complex.Abs(Attributes[3].Value) > 0)
										{

											//Ze and Zo :
											double resultValue = ResolveVariableFormula(attributeCount - 3, inputs);
											Attributes[attributeCount - 3].OldValue = resultValue;
											Attributes[attributeCount - 3].Value = resultValue;
											SetExpression(attributeCount - 3, resultValue);
											resultValue = ResolveVariableFormula(attributeCount - 2, inputs);
											Attributes[attributeCount - 2].OldValue = resultValue;
											Attributes[attributeCount - 2].Value = resultValue;
											SetExpression(attributeCount - 2, resultValue);
											resultValue = ResolveVariableFormula(attributeCount - 1, inputs);
											Attributes[attributeCount - 1].OldValue = resultValue;
											Attributes[attributeCount - 1].Value = resultValue;
											SetExpression(attributeCount - 1, resultValue);
										}
									}
									break;
								// Trailing group edited: solve attributes 1 to 3, guarded by
								// nonzero magnitudes of 0, 4, 5 and 6.
								case 4:
								case 5:
								case 6:
									{
										Attributes[0].Value = EvaluateExpression(0);
										Attributes[attributeCount - 3].Value = EvaluateExpression(attributeCount - 3);
										Attributes[attributeCount - 2].Value = EvaluateExpression(attributeCount - 2);
										Attributes[attributeCount - 1].Value = EvaluateExpression(attributeCount - 1);

										if (Complex.Abs(Attributes[0].Value) > 0 && Complex.Abs(Attributes[4].Value) > 0 && Complex.Abs(Attributes[5].Value) > 0 && Complex.Abs(Attributes[6].Value) > 0)
										{
											double resultValue = ResolveVariableFormula(1, inputs);
											Attributes[1].OldValue = resultValue;
											Attributes[1].Value = resultValue;
											SetExpression(1, resultValue);
											resultValue = ResolveVariableFormula(2, inputs);
											Attributes[2].OldValue = resultValue;
											Attributes[2].Value = resultValue;
											SetExpression(2, resultValue);
											resultValue = ResolveVariableFormula(3, inputs);
											Attributes[3].OldValue = resultValue;
											Attributes[3].Value = resultValue;
											SetExpression(3, resultValue);
										}
									}
									break;
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Same two-way solve as CalculateAt, but an edit is found by Value differing from
		/// OldValue, and the direction comes from the edited index itself, with nothing remembered.
		/// An edit to attribute 0 lands in the default case, which tries the forward solve first
		/// and the backward one second.
		/// </summary>
		public void Calculate()
		{
			if (!CanAnalysis())
			{
				return;
			}
			int attributeCount = Attributes.Count; //input size
			string[] inputs = ConvertAttributesToString();
			switch (Attributes.Count)
			{
				case 5:
				default:
					for (int i = 0; i < Attributes.Count; i++)
					{
						if (Attributes[i].IsFocus && Attributes[i].Value != Attributes[i].OldValue)
						{
							switch (i)
							{
								case 1:
								case 2:
									{
										Attributes[0].Value = EvaluateExpression(0);
										// Re-evaluates 0 and the trailing slots rather than 1 and
										// 2, then guards on 0, 1 and 2 before solving the trailing
										// pair.
										Attributes[attributeCount - 2].Value = EvaluateExpression(attributeCount - 2);
										Attributes[attributeCount - 1].Value = EvaluateExpression(attributeCount - 1);

										if (Complex.Abs(Attributes[0].Value) > 0 && Complex.Abs(Attributes[1].Value) > 0 && Complex.Abs(Attributes[2].Value) > 0)
										{
											double resultValue = ResolveVariableFormula(attributeCount - 2, inputs);
											Attributes[attributeCount - 2].OldValue = resultValue;
											Attributes[attributeCount - 2].Value = resultValue;
											SetExpression(attributeCount - 2, resultValue);

											resultValue = ResolveVariableFormula(attributeCount - 1, inputs);
											Attributes[attributeCount - 1].OldValue = resultValue;
											Attributes[attributeCount - 1].Value = resultValue;
											SetExpression(attributeCount - 1, resultValue);
										}
									}
									break;
								case 3:
								case 4:
									{
										Attributes[0].Value = EvaluateExpression(0);
										Attributes[1].Value = EvaluateExpression(1);
										Attributes[2].Value = EvaluateExpression(2);

										// The guard names indexes 3 and 4 directly; they equal
										// attributeCount - 2 and attributeCount - 1 only when
										// there are five attributes.
										if (Complex.Abs(Attributes[0].Value) > 0 && Complex.Abs(Attributes[3].Value) > 0 && Complex.Abs(Attributes[4].Value) > 0)
										{
											double resultValue = ResolveVariableFormula(1, inputs);
											Attributes[1].OldValue = resultValue;
											Attributes[1].Value = resultValue;
											SetExpression(1, resultValue);
											resultValue = ResolveVariableFormula(2, inputs);
											Attributes[2].OldValue = resultValue;
											Attributes[2].Value = resultValue;
											SetExpression(2, resultValue);
										}
									}
									break;
								// Attribute 0 or an index above 4: re-evaluate all five slots,
								// solve forward when 0, 1 and 2 are nonzero, otherwise solve
								// backward when 0, 3 and 4 are. Example: attribute 1 evaluates to
								// 0 while 3 and 4 do not, so 1 and 2 are recomputed from the
								// trailing pair.
								default:
									{
										Attributes[0].Value = EvaluateExpression(0);
										Attributes[1].Value = EvaluateExpression(1);
										Attributes[2].Value = EvaluateExpression(2);
										Attributes[attributeCount - 2].Value = EvaluateExpression(attributeCount - 2);
										Attributes[attributeCount - 1].Value = EvaluateExpression(attributeCount - 1);

										if (Complex.Abs(Attributes[0].Value) > 0 && Complex.Abs(Attributes[1].Value) > 0 && Complex.Abs(Attributes[2].Value) > 0)
										{
											double resultValue = ResolveVariableFormula(attributeCount - 2, inputs);
											Attributes[attributeCount - 2].OldValue = resultValue;
											Attributes[attributeCount - 2].Value = resultValue;
											SetExpression(attributeCount - 2, resultValue);

											resultValue = ResolveVariableFormula(attributeCount - 1, inputs);
											Attributes[attributeCount - 1].OldValue = resultValue;
											Attributes[attributeCount - 1].Value = resultValue;
											SetExpression(attributeCount - 1, resultValue);
										}
										else if (Complex.Abs(Attributes[0].Value) > 0 && Complex.Abs(Attributes[3].Value) > 0 && Complex.Abs(Attributes[4].Value) > 0)
										{
											double resultValue = ResolveVariableFormula(1, inputs);
											Attributes[1].OldValue = resultValue;
											Attributes[1].Value = resultValue;
											SetExpression(1, resultValue);
											resultValue = ResolveVariableFormula(2, inputs);
											Attributes[2].OldValue = resultValue;
											Attributes[2].Value = resultValue;
											SetExpression(2, resultValue);
										}
									}
									break;
							}
						}
					}
					break;
				// Same pattern for seven attributes with groups 1 to 3 and 4 to 6; the default
				// case prefers solving the trailing three and falls back to solving 1 to 3.
				case 7:
					for (int i = 0; i < Attributes.Count; i++)
					{
						if (Attributes[i].IsFocus && Attributes[i].Value != Attributes[i].OldValue)
						{
							switch (i)
							{
								case 1:
								case 2:
								case 3:
									{
										Attributes[0].Value = EvaluateExpression(0);
										Attributes[attributeCount - 3].Value = EvaluateExpression(attributeCount - 3);
										Attributes[attributeCount - 2].Value = EvaluateExpression(attributeCount - 2);
										Attributes[attributeCount - 1].Value = EvaluateExpression(attributeCount - 1);

										if (Complex.Abs(Attributes[0].Value) > 0 && Complex.Abs(Attributes[1].Value) > 0 && Complex.Abs(Attributes[2].Value) > 0 && Complex.Abs(Attributes[3].Value) > 0)
										{
											//Ze and Zo :
											double resultValue = ResolveVariableFormula(attributeCount - 3, inputs);
											Attributes[attributeCount - 3].OldValue = resultValue;
											Attributes[attributeCount - 3].Value = resultValue;
											SetExpression(attributeCount - 3, resultValue);
											resultValue = ResolveVariableFormula(attributeCount - 2, inputs);
											Attributes[attributeCount - 2].OldValue = resultValue;
											Attributes[attributeCount - 2].Value = resultValue;
											SetExpression(attributeCount - 2, resultValue);
											resultValue = ResolveVariableFormula(attributeCount - 1, inputs);
											Attributes[attributeCount - 1].OldValue = resultValue;
											Attributes[attributeCount - 1].Value = resultValue;
											SetExpression(attributeCount - 1, resultValue);

										}
									}
									break;
								case 4:
								case 5:
								case 6:
									{
										Attributes[0].Value = EvaluateExpression(0);
										Attributes[1].Value = EvaluateExpression(1);
										Attributes[2].Value = EvaluateExpression(2);
										Attributes[3].Value = EvaluateExpression(3);

										if (Complex.Abs(Attributes[0].Value) > 0 && Complex.Abs(Attributes[4].Value) > 0 && Complex.Abs(Attributes[5].Value) > 0 && Complex.Abs(Attributes[6].Value) > 0)
										{
											double resultValue = ResolveVariableFormula(1, inputs);
											Attributes[1].OldValue = resultValue;
											Attributes[1].Value = resultValue;
											SetExpression(1, resultValue);
											resultValue = ResolveVariableFormula(2, inputs);
											Attributes[2].OldValue = resultValue;
											Attributes[2].Value = resultValue;
											SetExpression(2, resultValue);
											resultValue = ResolveVariableFormula(3, inputs);
											Attributes[3].OldValue = resultValue;
											Attributes[3].Value = resultValue;
											SetExpression(3, resultValue);
										}
									}
									break;
								default:
									{
										Attributes[0].Value = EvaluateExpression(0);
										Attributes[1].Value = EvaluateExpression(1);
										Attributes[2].Value = EvaluateExpression(2);
										Attributes[3].Value = EvaluateExpression(3);
										Attributes[attributeCount - 3].Value = EvaluateExpression(attributeCount - 3);
										Attributes[attributeCount - 2].Value = EvaluateExpression(attributeCount - 2);
										Attributes[attributeCount - 1].Value = EvaluateExpression(attributeCount - 1);

										if (Complex.Abs(Attributes[0].Value) > 0 && Complex.Abs(Attributes[1].Value) > 0 && Complex.Abs(Attributes[2].Value) > 0 && Complex.Abs(Attributes[3].Value) > 0)
										{
											//Ze and Zo :
											double resultValue = ResolveVariableFormula(attributeCount - 3, inputs);
											Attributes[attributeCount - 3].OldValue = resultValue;
											Attributes[attributeCount - 3].Value = resultValue;
											SetExpression(attributeCount - 3, resultValue);
											resultValue = ResolveVariableFormula(attributeCount - 2, inputs);
											Attributes[attributeCount - 2].OldValue = resultValue;
											Attributes[attributeCount - 2].Value = resultValue;
											SetExpression(attributeCount - 2, resultValue);
											resultValue = ResolveVariableFormula(attributeCount - 1, inputs);
											Attributes[attributeCount - 1].OldValue = resultValue;
											Attributes[attributeCount - 1].Value = resultValue;
											SetExpression(attributeCount - 1, resultValue);
										}
										else if (Complex.Abs(Attributes[0].Value) > 0 && Complex.Abs(Attributes[4].Value) > 0 && Complex.Abs(Attributes[5].Value) > 0 && Complex.Abs(Attributes[6].Value) > 0)
										{
											double resultValue = ResolveVariableFormula(1, inputs);
											Attributes[1].OldValue = resultValue;
											Attributes[1].Value = resultValue;
											SetExpression(1, resultValue);
											resultValue = ResolveVariableFormula(2, inputs);
											Attributes[2].OldValue = resultValue;
											Attributes[2].Value = resultValue;
											SetExpression(2, resultValue);
											resultValue = ResolveVariableFormula(3, inputs);
											Attributes[3].OldValue = resultValue;
											Attributes[3].Value = resultValue;
											SetExpression(3, resultValue);
										}
									}
									break;
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Builds yMatrixValue once per resolution. Each attribute becomes a string, from its
		/// expression evaluated against schematicVariables or, without an expression, from its
		/// stored Value; these fill the {n} placeholders of yMatrixExpression. The part's variables
		/// are then evaluated with the given f and inlined into every cell. Nothing happens while
		/// isFormulaSetResolved is true.
		/// </summary>
		public override void Calculate(double f)
		{
			if (!this.isFormulaSetResolved)
			{
				// No attributes: all three matrices become 0 by 0 and the flag stays false, so the
				// next call tries again.
				if (Attributes.Count == 0)
				{
					yMatrixExpression = StringMatrix.MatrixCreate(0, 0);
					yMatrixValue = StringMatrix.MatrixCreate(0, 0);
					yMatrixMapValue = StringMatrix.MatrixCreate(0, 0);
					return;
				}
				List<string> value = new List<string>();
				foreach (Attribute item in Attributes)
				{
					if (!string.IsNullOrEmpty(item.Expression))
					{
						// A failed parse or evaluation leaves cvalue at 0, so that attribute
						// contributes the string form of zero.
						FloatingPoint cvalue = 0.0;
						try
						{
							Expression expMath = Infix.ParseOrThrow(item.Expression);
							cvalue = MathNet.Symbolics.Evaluate.Evaluate(schematicVariables, expMath);
						}
						catch (Exception ex)
						{
						}
						value.Add(ExpressionHelper.ComplexToString(cvalue.ComplexValue));
					}
					else
					{
						value.Add(ExpressionHelper.ComplexToString(item.Value));
					}
				}
				// The value matrix takes the template's shape; each cell is the template text with
				// {0}, {1} and so on replaced by the strings of attributes 0, 1 and so on, e.g. a
				// cell "{0}/{1}" becomes the first two value strings joined by "/", then
				// normalized.
				int rows = StringMatrix.GetRowCount(yMatrixExpression);
				int columns = StringMatrix.GetColumnCount(yMatrixExpression);
				yMatrixValue = StringMatrix.MatrixCreate(rows, columns);
				for (int i = 0; i < rows; i++)
				{
					for (int j = 0; j < columns; j++)
					{
						yMatrixValue[i][j] = NormalizeExpression(string.Format(yMatrixExpression[i][j], value.ToArray()));
					}
				}

				// Without part variables the cells stay as formatted above and the flag is not
				// set, so every later call rebuilds them.
				if (Variables.Count > 0)
				{
					var local = ExpressionHelper.GetBuildInVariables();
					local.Add("f", f);
					for (int i = 0; i < Variables.Count; i++)
					{
						VariableFormula variable = Variables[i];
						FloatingPoint val = 0.0;
						if (variable.Formula == null)
						{
							val = variable.ComplexValue;
						}
						else if (string.IsNullOrEmpty(variable.Formula.Expression))
						{
							val = variable.ComplexValue;
						}
						else
						{
							// Formats a copy so the stored formula keeps its placeholders for
							// later resolutions.
							ConditionalExpression newFormula = new ConditionalExpression()
							{
								Condition = variable.Formula.Condition,
								Expression = variable.Formula.Expression,
								NegateExpression = variable.Formula.NegateExpression
							};
							newFormula.Expression = string.Format(newFormula.Expression, value.ToArray());
							newFormula.NegateExpression = string.Format(newFormula.NegateExpression, value.ToArray());
							// The chosen text gets a second Format pass with the attributes' raw
							// expression texts, so any placeholder still present after the first
							// pass becomes expression text, not a value.
							string intermediate = GetExpression(newFormula, local);

							string[] attributeExpressions = new string[Attributes.Count];
							for (int j = 0; j < Attributes.Count; j++)
							{
								attributeExpressions[j] = Attributes[j].Expression;
							}
							intermediate = string.Format(intermediate, attributeExpressions);
							FloatingPoint varVal = FloatingPoint.Undef;
							try
							{
								varVal = ExpressionHelper.Evaluate(local, intermediate);
							}
							catch (Exception ex)
							{
							}

							// Only a defined, finite result updates the stored magnitude and
							// ComplexValue; otherwise val stays 0 for later variables while the
							// stored values remain, and ReplaceVariable below inlines those stored
							// values.
							if (!ExpressionHelper.IsUndefinedOrInfinity(varVal))
							{
								val = varVal.ComplexValue;
								Variables[i].Value = Complex.Abs(val.ComplexValue);

								Variables[i].ComplexValue = val.ComplexValue;
							}
						}

						// Variables enter the table in list order, so a variable's formula can use
						// those listed before it but not those after.
						if (local.ContainsKey(variable.Variable))
						{
							local[variable.Variable] = val;
						}
						else
						{
							local.Add(variable.Variable, val);
						}
					}

					// Replaces variable names in each cell with their ComplexValue text and
					// reprints the cell strictly; this parse is not guarded, so a malformed cell
					// throws out of the method with the flag still false.
					for (int i = 0; i < rows; i++)
					{
						for (int j = 0; j < columns; j++)
						{
							Expression parsed = Infix.ParseOrThrow(ReplaceVariable(yMatrixValue[i][j]));
							yMatrixValue[i][j] = Infix.FormatStrict(parsed);
						}
					}
					// Once set, later calls do nothing, whatever f they pass, while the flag stays
					// true.
					isFormulaSetResolved = true;
				}
			}
		}

		/// <summary>
		/// Re-evaluates every attribute expression against schematicVariables and writes the result
		/// to both OldValue and Value, so Calculate() afterwards sees no attribute as edited. An
		/// error is not caught and stops the loop part way.
		/// </summary>
		public void Evaluate()
		{
			for (int i = 0; i < Attributes.Count; i++)
			{
				Expression parsed = Infix.ParseOrThrow(Attributes[i].Expression);
				FloatingPoint value = MathNet.Symbolics.Evaluate.Evaluate(schematicVariables, parsed);
				Attributes[i].OldValue = value.ComplexValue;
				Attributes[i].Value = value.ComplexValue;
			}
		}

	}
}
