/*
 * Wraps a JSON record, or an array of records, and answers template-style lookups on it: dotted
 * paths with bracketed indices, an optional leading '-' for negation and a trailing "length" for
 * counts. For array data, NextDataset moves a cursor that starts at -1, so it must be called
 * before any lookup; Get and every formatter then read only the selected record. Repeat and Next
 * run loops by writing each element into the current record under a variable name, so later paths
 * resolve through that name. EvalStatement puts looked-up values into a condition and runs it as a
 * C# script, and the remaining public methods turn looked-up values into display text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Microsoft.CodeAnalysis.CSharp.Scripting;

namespace CheckoutCore {
	namespace DataHandlers {

		public class Dataset {

			/// <summary>
			/// Either a JArray of records or a single record; ForceSequential can replace a single
			/// record with a one-element JArray.
			/// </summary>
			private dynamic Data = null;
			/// <summary>
			/// Decides whether GetUsableData indexes Data by SequentialIndex.
			/// </summary>
			private bool Sequential = false;
            /// <summary>
            /// Filled on the first FetchDefaultCurrency call, in the six-field order Currency
            /// reads.
            /// </summary>
            private string[] DefaultCurrency = null;
            /// <summary>
            /// -1 means no record is selected yet, so the first successful NextDataset moves it to
            /// 0.
            /// </summary>
            private int SequentialIndex = -1;
			/// <summary>
			/// Keyed by loop variable; Repeat replaces any loop already registered under the same
			/// name.
			/// </summary>
			private Dictionary<string, RepeatLoop> ActiveRepeatLoops = new Dictionary<string, RepeatLoop>();

			public Dataset(dynamic Dataset) {
				this.Data = Dataset;
				// The exact type test means only a JArray counts as sequential.
				this.Sequential = this.Data.GetType() == typeof(JArray);
			}

			public bool IsSequential() {
				return this.Sequential;
			}

			/// <summary>
			/// Wrapping a single record lets both data shapes share the cursor logic; data that is
			/// already an array is left as it is.
			/// </summary>
			public void ForceSequential() {
				if (!this.Sequential) {
					dynamic SequentialDataset = new JArray();
					SequentialDataset.Add(this.Data);
					this.Data = SequentialDataset;
					this.Sequential = true;
				}
			}

			/// <summary>
			/// With three records, calls return true, true, true, then false, and the index stays
			/// at 2. A single object first becomes a one-record array, so its first call returns
			/// true and its second returns false.
			/// </summary>
			public bool NextDataset() {
				this.ForceSequential();
				if (this.Sequential) {
					int Index = this.SequentialIndex;
					if (Index + 1 < ((JArray)this.Data).Count) {
						this.SequentialIndex++;
						return true;
					}
					return false;
				}
				return true;
			}

			/// <summary>
			/// A non-sequential record is returned whole; otherwise the record at the cursor is
			/// returned.
			/// </summary>
			private dynamic GetUsableData() {
				if (!this.IsSequential()) {
					return this.Data;
				}
				return this.Data[this.SequentialIndex];
			}

			/// <summary>
			/// Resolves one segment and recurses on the rest. For ["order","items[1][0]","name"] it
			/// reads "order", then "items", applies index 1 and then 0, and then reads "name". An
			/// index that does not parse as an integer becomes 0, and a missing name gives null
			/// instead of throwing.
			/// </summary>
			private dynamic GetDeepProperty(dynamic Dataset, string[] PropertyPath) {
				MatchCollection Matches = Regex.Matches(PropertyPath[0], @"\[(.*?)\]");
				if (Matches.Count > 0) { // Find via quarry
					string PropertyName = PropertyPath[0].Substring(0, PropertyPath[0].IndexOf('['));
					if (Dataset[PropertyName] != null) { // Immedietally fnd the JSON sub-object
						Dataset = Dataset[PropertyName];
						foreach (dynamic Index in Matches) { // Compile indices and decrement voer the set to find the last target
							int IndexValue = 0;
							int.TryParse(Index.ToString().Trim(new char[]{'[', ']'}), out IndexValue);
							Dataset = Dataset[IndexValue];
						}
						return PropertyPath.Length == 1 ? Dataset : this.GetDeepProperty(Dataset, PropertyPath.Skip(1).ToArray()); // Return if the last property, otherwise repeat with next sub-property set
					}
					return null;
				} else if (Dataset[PropertyPath[0]] != null) { // Immedietally fnd the JSON sub-object
					return PropertyPath.Length == 1 ? Dataset[PropertyPath[0]] : this.GetDeepProperty(Dataset[PropertyPath[0]], PropertyPath.Skip(1).ToArray()); // Return if the last property, otherwise repeat with next sub-property set
				}
				return null;
			}

			/// <summary>
			/// "items.length" returns the count of the array at "items". A negated Float such as
			/// 2.5 comes back as the text "-2.5" with a '.' separator, and a negated Integer as
			/// text too. Any other negated type is returned unchanged. Any exception, including one
			/// from an empty path, is logged and gives "".
			/// </summary>
			public dynamic Get(string Property) {
				try {
					bool Negated = Property[0] == '-';
					Property = Property.TrimStart('-');
					dynamic Dataset = this.GetUsableData();
					if (Property == null) {
						return Dataset;
					} else {
						string[] Properties = Property.Split('.');
						// If the path before "length" is not an array, the cast fails and the call
						// falls through to "".
						if (Properties.Last() == "length") {
							Properties = Properties.Take(Properties.Length - 1).ToArray();
							return ((JArray)this.GetDeepProperty(Dataset, Properties)).Count;
						} else if (Negated == false) {
							return this.GetDeepProperty(Dataset, Properties);
						} else {
							JValue Value = this.GetDeepProperty(Dataset, Properties);
							switch (Value.Type) {
								case JTokenType.Float: float FloatValue = -Value.ToObject<float>();
									return FloatValue.ToString(new NumberFormatInfo(){ NumberDecimalSeparator = "." });
								case JTokenType.Integer: int IntegerValue = -Value.ToObject<int>();
									return IntegerValue.ToString();
							}
							return Value;
						}
					}
				} catch (Exception E) {
					Console.WriteLine($"Failed to fetch property {Property} from dataset: {E.Message}.");
				}
				return "";
			}

			public void Repeat(string Property, string Variable) {
				if (this.ActiveRepeatLoops.ContainsKey(Variable)) {
					this.ActiveRepeatLoops.Remove(Variable);
				}
				JArray Loop = this.Get(Property);
				Loop = Loop == null ? new JArray() : Loop;
				this.ActiveRepeatLoops.Add(Variable, new RepeatLoop{ Data = Loop });
			}

			/// <summary>
			/// For object elements it adds 1-based meta fields, so the second element gets __index
			/// 2, __odd "N" and __even "Y". When the elements run out, the loop is removed, the
			/// variable is set to null and false is returned. An unknown variable also gives false.
			/// </summary>
			public bool Next(string Variable) {
				if (this.ActiveRepeatLoops.ContainsKey(Variable)) {
					dynamic Dataset = this.GetUsableData();
					if (this.ActiveRepeatLoops[Variable].Data.Count > this.ActiveRepeatLoops[Variable].Index + 1) {
						this.ActiveRepeatLoops[Variable].Index++; // Increment
						// Writes the current element into the current record under the loop
						// variable, so paths like "item.name" resolve against it.
						Dataset[Variable] = this.ActiveRepeatLoops[Variable].Data[this.ActiveRepeatLoops[Variable].Index]; // Set sub-dataset component
						if(Dataset[Variable].GetType() == typeof(JObject)) { // Set meta properties for JSON Object loops
							bool Odd = ((this.ActiveRepeatLoops[Variable].Index + 1) % 2) != 0;
							Dataset[Variable]["__index"] = this.ActiveRepeatLoops[Variable].Index + 1;
							Dataset[Variable]["__odd"] = Odd ? "Y" : "N";
							Dataset[Variable]["__even"] = !Odd ? "Y" : "N";
						}
						return true;
					} else { // Unset if out of bounds
						this.ActiveRepeatLoops.Remove(Variable);
						Dataset[Variable] = null;
					}
				}
				return false;
			}

			/// <summary>
			/// Tokens are split on single spaces. A token that opens a quote without closing it
			/// starts a segment that runs until a token ends with a quote, so 'New York' becomes
			/// the one literal "New York".
			/// </summary>
			public bool EvalStatement(string Statement) {
				string OriginalStatement = (string)Statement.Clone();
				List<string> StatementComponents = new List<string>();
				List<string> MaskedSegment = new List<string>();
				foreach (string Chunk in Statement.Split(" ")) { // Build components
					if (Chunk[0] == '\'' && Chunk[Chunk.Length - 1] == '\'') {
						StatementComponents.Add("\"" + (Chunk.Trim('\'')) + "\"");
					} else if (Chunk[0] == '\'' && Chunk[Chunk.Length - 1] != '\'') {
						MaskedSegment = new List<string>(){ Chunk };
					} else if (MaskedSegment.Count > 0) {
						MaskedSegment.Add(Chunk);
						if (Chunk[Chunk.Length - 1] == '\'') {
							StatementComponents.Add("\"" + (String.Join(" ", MaskedSegment).Trim('\'')) + "\"");
							MaskedSegment = new List<string>();
						}
					} else {
						StatementComponents.Add(Chunk);
					}
				}
				int Score = 0;
				// Every token that is not an operator, a string literal, a plain digit run,
				// true/false or an arithmetic sign is taken as a dataset path and replaced by its
				// value. A leading '!' is kept in front of the substituted value. For example,
				// "status == 'paid'", with status set to paid, becomes "paid" == "paid" with Score
				// 1.
				for (int C = 0;C < StatementComponents.Count;C++) { // Resolve possible dataset properties
					StatementComponents[C] = StatementComponents[C].Replace("===", "==").Replace("!==", "!=");
					bool IsParameter = new string[]{"==", "!=", ">", "<", ">=", "<=", "&&", "||"}.Contains(StatementComponents[C]);
					// Counts comparison and logical operators. With none present, any non-empty,
					// non-null, non-false, non-numeric result counts as true without evaluation.
					Score += IsParameter ? 1 : 0;
					if (!IsParameter) {
						if (StatementComponents[C].Length < 2 || StatementComponents[C][0] != '\"' || StatementComponents[C][StatementComponents[C].Length - 1] != '\"') {
							if (!Regex.IsMatch(StatementComponents[C], @"^\d+$") && !(new string[]{"true", "false", "+", "-", "*", "/"}.Contains(StatementComponents[C]))) {
								if (StatementComponents[C][0] == '!') {
									StatementComponents[C] = "!" + (this.CreateStatementParameter(this.Get(StatementComponents[C].Substring(1))));
								} else {
									StatementComponents[C] = this.CreateStatementParameter(this.Get(StatementComponents[C]));
								}
							}
						} else { // Rebuild string literals so their contents stay plain text
							StatementComponents[C] = QuoteLiteral(StatementComponents[C].Substring(1, StatementComponents[C].Length - 2));
						}
					}
				}
				Statement = String.Join(" ", StatementComponents).Trim();
				// Falsy results return false without running a script.
				if (Statement.Length == 0 || Statement == "null" || Statement == "\"\"" || Statement == "false" || Statement == "!true") {
					return false;
				}
				double Numeric = 0.0;
				// A lone number is true only when positive, so "0" gives false and "3" gives true.
				if (double.TryParse(Statement, out Numeric)) {
					return Numeric > 0.0;
				}
				if (Score == 0 && Statement.Trim().Length > 0 && Statement.Trim() != "null") {
					return true;
				}
				try { // Evalaute statement
					// Errors from building or running the script, such as a compile error in the
					// substituted text, are logged with the original and substituted statement and
					// give false.
					Task<bool> StatementEvaluationTask = CSharpScript.EvaluateAsync<bool>(Statement);
					try {
						StatementEvaluationTask.RunSynchronously();
					} catch (Exception) { }
					return StatementEvaluationTask.Result;
				} catch (Exception Ex) {
					Console.WriteLine("Error executing statement \"{0}\" ({1}): {2}", OriginalStatement, Statement, Ex.Message);
					return false;
				}
			}

			/// <summary>
			/// Turns a looked-up value into C# source text. Containers become a quoted JSON string,
			/// null becomes null, and booleans become keywords. Numbers use a '.' separator, so
			/// 12.5 stays 12.5 and the text Box becomes "Box".
			/// </summary>
			private string CreateStatementParameter(object Item) {
				// Get also answers counts ("x.length") as numbers, a negated path ("-x") as the
				// number's text and lists or objects as containers.
				if (Item is JContainer) {
					return QuoteLiteral(Item.ToString());
				}
				if (Item is string Text && double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out _)) {
					return Text;
				}
				// Plain values, such as the int count from a "length" path, are wrapped in a
				// JValue so they reach the numeric branch.
				JValue Value = Item == null || Item is JValue ? (JValue)Item : new JValue(Item);
				if (Value == null) {
					return "null";
				}
				switch (Value.Type) {
					case JTokenType.Float: case JTokenType.Integer: return Value.ToString(new NumberFormatInfo(){ NumberDecimalSeparator = ".", CurrencyGroupSeparator = "" });
					case JTokenType.Boolean: return !((bool)Value) ? "false" : "true";
				}
				return QuoteLiteral(Value.ToString());
			}

			/// <summary>
			/// Backslashes are escaped first so that the escapes added afterwards are not doubled;
			/// a"b becomes "a\"b".
			/// </summary>
			private static string QuoteLiteral(string Text) {
				return "\"" + Text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
			}

			/// <summary>
			/// The path's value is parsed with the pattern "YYYY-MM-DD HH:mm:ss" and formatted with
			/// the first argument, or "DD/MM/YYYY" when there is none.
			/// </summary>
			public string Date(string Value, string[] Args) {
				Value = (string)this.Get(Value);
				string Format = Args.Length > 0 ? Args[0] : "DD/MM/YYYY";
				return new Moment.Moment(Value, "YYYY-MM-DD HH:mm:ss").ToString(Format);
			}

			/// <summary>
			/// A value made only of digits is used as is; anything else is looked up as a path, and
			/// text that fails to parse becomes 0. The arguments are decimal digits (default 0),
			/// decimal separator (default ".") and group separator (default none), and pattern 1
			/// puts a minus sign in front. For example, 1234.5 with ["2", ",", "."] gives 1.234,50.
			/// </summary>
			public string Number(string Value, string[] Args) {
				Value = (Regex.IsMatch(Value, @"^\d+$") ? Value : this.Get(Value));
				double ValueNumber = 0.0;
				double.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out ValueNumber);
				return ValueNumber.ToString("C", new NumberFormatInfo(){ CurrencySymbol = "", CurrencyDecimalDigits = Convert.ToInt32(Args.Length > 0 ? Args[0] : (object)0), CurrencyDecimalSeparator = Args.Length > 1 ? Args[1] : ".", CurrencyGroupSeparator = Args.Length > 2 ? Args[2] : "", CurrencyNegativePattern = 1 }).Trim();
			}

			/// <summary>
			/// The value is not scaled, so 12.5 with one decimal gives 12.5%.
			/// </summary>
			public string Percentage(string Value, string[] Args) {
				return this.Number(Value, Args) + "%";
			}

			/// <summary>
			/// Each array element is converted with ToString and joined with the first argument, or
			/// ", " when there is none.
			/// </summary>
			public string Join(string Value, string[] Args) {
				string Separator = Args.Length > 0 ? Args[0] : ", ";
				return String.Join(Separator, ((JArray)this.Get(Value)).Select(Item => Item.ToString()));
			}
			
			/// <summary>
			/// Currencies.GetCurrency is called at most once per Dataset, since its result is
			/// cached.
			/// </summary>
			private string[] FetchDefaultCurrency() {
				if (this.DefaultCurrency == null) {
					DAO.CurrenciesDAO Currency = Currencies.GetCurrency();
					this.DefaultCurrency = new string[]{ Currency.currency_symbol, Currency.currency_symbolLocation, Currency.currency_iso, Currency.currency_decimals.ToString(), Currency.currency_decimalSeperator, Currency.currency_thousandSeperator };
				}
				return this.DefaultCurrency;
			}

			/// <summary>
			/// With no arguments, the part before the first underscore becomes a prefix, so
			/// "order_total" reads order_currencySymbol and its sibling fields. If the symbol is
			/// missing, the prefix of the record's first property name is tried instead. Args[1] of
			/// "BEFORE" or "AFTER" places Args[0] with a space before or after the number, and
			/// Args[3] to Args[5] go to Number.
			/// </summary>
			public string Currency(string Value, string[] Args) {
				if (Args.Length == 0) {
					if (Value.Contains("_")) {
						string SetPrefix = Value.Substring(0, Value.IndexOf("_")).TrimStart('-');
						if (this.Get(SetPrefix + "_currencySymbol") == null) {
							// The cast and First() need the current record to be a non-empty
							// object.
							string NextPrefix = ((JObject)this.GetUsableData()).Properties().Select(P => P.Name).First();
							if (NextPrefix.Contains("_")) {
								SetPrefix = NextPrefix.Substring(0, NextPrefix.IndexOf("_"));
							}
						}
						// An empty field (no thousands separator) keeps its place; only a fully
						// empty set falls back to the default currency.
						string[] Fields = new string[]{ (string)this.Get(SetPrefix + "_currencySymbol"), (string)this.Get(SetPrefix + "_currencySymbolLocation"), (string)this.Get(SetPrefix + "_currencyIso"), (string)this.Get(SetPrefix + "_currencyDecimals"), (string)this.Get(SetPrefix + "_currencyDecimalSeperator"), (string)this.Get(SetPrefix + "_currencyThousandSeperator") };
						Args = Fields.All(string.IsNullOrEmpty) ? new string[0] : Fields.Select(X => X ?? "").ToArray();
					}
					if (Args.Length == 0) {
						Args = this.FetchDefaultCurrency();
					}
				}
				return (Args[1] == "BEFORE" ? (Args[0] + " ") : "") + this.Number(Value, new string[]{ Args[3], Args[4], Args[5] }) + (Args[1] == "AFTER" ? (" " + Args[0]) : "");
			}

			/// <summary>
			/// A prefix that does not end in '_' gets Pascal-case names (BoxId), and one that does
			/// gets lower camel case (boxId); an empty prefix throws and gives "". With boxId 3,
			/// box Crate, package Bottle, boxContents 6, contents 0.5 and unit L, the result is
			/// "Crate / Bottle 6x0.5 L". When boxId is not above 0, the box and box-contents parts
			/// are left out.
			/// </summary>
			public string ArticleContents(string Value, string[] Args) {
				try {
					JObject Properties = this.Get(Value);
					string Prefix = Args.Length > 0 ? Args[0] : "";
					bool CamelCase = Prefix[Prefix.Length - 1] != '_';
					return (
						(
							(
								((AvaloniaTools.Parsers.ParseInt(Properties[Prefix + (CamelCase ? "BoxId" : "boxId")]) > 0) ? (Properties[Prefix + (CamelCase ? "Box" : "box")]?.ToString() + " / ") : "") +
								(Properties[Prefix + (CamelCase ? "Package" : "package")]?.ToString()) + " "
							) +
							((AvaloniaTools.Parsers.ParseInt(Properties[Prefix + (CamelCase ? "BoxId" : "boxId")]) > 0) ? (Properties[Prefix + (CamelCase ? "BoxContents" : "boxContents")]?.ToString() + "x") : "")
						) + (Properties[Prefix + (CamelCase ? "Contents" : "contents")]?.ToString()) + " " + (Properties[Prefix + (CamelCase ? "ContentsUnit" : "contentsUnit")]?.ToString())
					).Trim();
				} catch (Exception Ex) {
					Console.WriteLine(Ex.StackTrace);
				}
				return "";
			}
		}
	}
}
