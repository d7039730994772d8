/*
 * Expands a stored XML template against a Dataset. The markup is loaded under a synthetic root and
 * walked depth-first, with ds-if, ds-switch and ds-repeat elements deciding which subtrees are
 * visited, removed or cloned, and {{...}} placeholders in text nodes are filled from the dataset.
 * Subclasses receive each ordinary element and text node through ParseChildNode, and
 * PassedIfStatement and StartedRepeat notify them of passed conditions and started repeats. Parse
 * must run before ReplaceParameters or CheckStatement, because both read the Dataset field that
 * Parse sets.
 */
using CheckoutCore.DAO;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace CheckoutCore.DataHandlers
{
    public abstract class DatasetParser
    {
        /// <summary>
        /// Holds the fetched record whose document_xml is the template; Parse shadows the name with
        /// a local XmlDocument, hence this.Document there.
        /// </summary>
        protected DocumentsDAO Document;
        /// <summary>
        /// Null until Parse assigns it; every placeholder, statement and repeat lookup goes through
        /// it.
        /// </summary>
        protected Dataset Dataset;

        public DatasetParser(int DocumentId)
        {
            Document = Documents.FetchDocument(DocumentId);
        }

        public void Parse(Dataset Dataset)
        {
            this.Dataset = Dataset;
            XmlDocument Document = new XmlDocument();
            // The stored markup is wrapped in a synthetic root so a fragment with several
            // top-level nodes still loads. Any '&' not already starting an entity like "&amp;" or
            // "&#38;" is escaped first, otherwise LoadXml would throw on bare ampersands.
            Document.LoadXml("<xml>" + new Regex("&(?![a-zA-Z]{2,6};|#[0-9]{2,4};)").Replace(this.Document.document_xml, "&amp;") + "</xml>");
            // Parsing starts at the synthetic root, so every top-level node is visited like a
            // nested one.
            ParseChildNodes(Document.DocumentElement);
        }

        private void ParseChildNodes(XmlNode Node)
        {
            if (Node == null)
                return;
            foreach (XmlNode ChildNode in Node.ChildNodes)
            {
                // Text nodes have their placeholders substituted in place before the subclass sees
                // them; ParseChildNode's result is ignored here since text nodes have no children.
                if (ChildNode.NodeType == XmlNodeType.Text)
                {
                    ChildNode.InnerText = ReplaceParameters(ChildNode.InnerText);
                    ParseChildNode(ChildNode);
                }
                else
                {
                    switch (ChildNode.Name)
                    {
                        // A failed ds-if is left in the tree as is; only descent into it is
                        // skipped.
                        case "ds-if":
                            // If the the given statement does not Evaluate to True then it is skipped
                            if (!CheckStatement(GetXmlNodeAttribute(ChildNode, "statement")))
                                continue; // If statement failed ParseChildNode should not Be executed

                            PassedIfStatement(ChildNode); // Do some stuff before we iterate the child node of the if statement
                            ParseChildNodes(ChildNode); // If statement passed parse all the child nodes
                            break;
                        case "ds-switch":
                            string Variable = Dataset.Get(GetXmlNodeAttribute(ChildNode, "statement")); // Will be a string
                            // FoundMatch only covers cases before the current node, so a
                            // ds-default that precedes the matching ds-case is still parsed; every
                            // matching case is parsed, not just the first.
                            bool FoundMatch = false;

                            // Iterates a copied list so that removing non-matching cases does not
                            // disturb the enumeration.
                            foreach (XmlNode Case in ChildNode.ChildNodes.Cast<XmlNode>().ToList())
                            {
                                if (Case.Name == "ds-case")
                                {
                                    if (GetXmlNodeAttribute(Case, "value") == Variable)
                                    {
                                        ParseChildNodes(Case);
                                        FoundMatch = true;
                                    }
                                    else
                                        Case.ParentNode.RemoveChild(Case);
                                }
                                else if (Case.Name == "ds-default")
                                {
                                    if (FoundMatch)
                                        Case.ParentNode.RemoveChild(Case);
                                    else
                                        ParseChildNodes(Case);
                                }
                            }
                            break;
                        case "ds-repeat":
                            StartedRepeat(ChildNode);
                            // Next is called with the same alias until it returns false; each pass
                            // parses a fresh deep clone of the element and inserts it before the
                            // original, so the output appears in iteration order ahead of the
                            // template node.
                            Dataset.Repeat(GetXmlNodeAttribute(ChildNode, "array"), GetXmlNodeAttribute(ChildNode, "as"));
                            while(Dataset.Next(GetXmlNodeAttribute(ChildNode, "as")))
                            {
                                XmlNode Clone = ChildNode.CloneNode(true);
                                ParseChildNodes(Clone);
                                ChildNode.ParentNode.InsertBefore(Clone, ChildNode);
                            }
                            break;
                        default:// Parse the node
                            if (ParseChildNode(ChildNode))
                                ParseChildNodes(ChildNode);
                            break;
                    }
                }
            }
         
        }

        public string ReplaceParameters(string Input)
        {
            // The lazy .*? makes "{{a}} and {{b}}" two matches rather than one spanning both.
            return new Regex("{{(.*?)}}").Replace(Input, new MatchEvaluator(HandleReplacementMatch));
        }

        string HandleReplacementMatch(Match Match)
        {
            // Trimming braces and spaces turns "{{ total }}" into "total".
            string Parameter = Match.Value.Trim(new char[] { '{', '}', ' ' });
            if (!Parameter.Contains("|"))
            {
                dynamic Value = Dataset.Get(Parameter);

                // JSON arrays and objects are serialized so the placeholder shows their JSON text.
                if (Value != null)
                    if (Value.GetType() == typeof(Newtonsoft.Json.Linq.JArray) || Value.GetType() == typeof(Newtonsoft.Json.Linq.JObject))
                        return Newtonsoft.Json.JsonConvert.SerializeObject(Value);
                    else
                        return Value.ToString();
                return null;
            }

            string Method = Parameter.Substring(Parameter.IndexOf("|") + 1).Trim();
            Parameter = Parameter.Substring(0, Parameter.IndexOf("|")).Trim();
            string[] Arguments = new string[0];
            if (Method.Contains(":"))
            {
                // Splits on colons outside single-quoted text: "fmt:'a:b':x" yields fmt, a:b and x
                // after quote trimming.
                string[] Parts = Regex.Split(Method, ":(?=(?:[^']*'[^']*')*[^']*$)");
                for (int i = 0; i < Parts.Length; i++)
                    Parts[i] = Parts[i].Trim('\'').Trim('"');
                Method = Parts[0].Trim();
                Arguments = Parts.Skip(1).Select(A => A.Trim()).ToArray();
            }
            try
            {
                // Example: "{{price|format:'0.00'}}" reflectively calls Dataset.Format("price",
                // {"0.00"}); a missing method, an empty name or a throwing call all land in the
                // catch and yield an empty string.
                Method = Method.Substring(0, 1).ToUpper() + Method.Substring(1);
                return Dataset.GetType().GetMethod(Method).Invoke(Dataset, new object[] { Parameter, Arguments }).ToString();
            }
            catch (Exception)
            {
                return ""; // Method does not exist
            }
        }

        protected string GetXmlNodeAttribute(XmlNode Node, string Attribute)
        {
            if (Node.Attributes[Attribute] != null)
                return Node.Attributes[Attribute].Value;
            // A missing attribute becomes an empty string, so a ds-case without value matches only
            // an empty variable and a ds-if without statement still reaches EvalStatement.
            return "";
        }

        protected bool CheckStatement(string Statement)
        {
            return Dataset.EvalStatement(Statement);
        }

        /// <summary>
        /// Return true to have the element's children walked.
        /// </summary>
        public abstract bool ParseChildNode(XmlNode Node);

        public abstract void PassedIfStatement(XmlNode Node);

        public abstract void StartedRepeat(XmlNode Node);
    }
}
