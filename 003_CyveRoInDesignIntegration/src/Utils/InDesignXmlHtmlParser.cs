/*
 * Converts between the site's XHTML rich text and tagged XML in both directions by walking an Html
 * Agility Pack tree and rewriting it in place. In the XHTML-to-XML direction, ParseXhtmlToXml
 * loads the tag mapping and resets the per-run counters and tag-style map. ParseHtmlNode then
 * recurses, sending tables, table parts and other mapped elements to their own handlers, wrapping
 * text in noxhtml elements and adding resolved styles to the caller's dictionaries, and
 * WriteNodeContentTo serializes the result. In the other direction, ParseXmlToXhtml reverses the
 * same mapping and ParseXmlNodes renames tags back, restores saved inline CSS and turns column
 * names and row counts back into spans. The counters and the map are instance state shared by one
 * run, so an instance should run one conversion at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using EPiServer.Shell;
using HtmlAgilityPack;
using CyveRo.InDesignIntegration.Models;

namespace CyveRo.InDesignIntegration.Utils
{
    public class InDesignXmlHtmlParser
    {
        /// <summary>
        /// Name of the spacer element ParseHtmlNode inserts before paragraph-level blocks; on the
        /// way back ParseXmlNodes removes it together with its contents, while other unmapped
        /// wrappers are unwrapped.
        /// </summary>
        private const string defaultAddtionBreakedLineTag = "additionbreakedline";

        /// <summary>
        /// Maps CSS absolute font-size keywords to pixel sizes for custom styles, e.g. font-size:
        /// large becomes FontSize 18px; any other value, such as 13px or 1.2em, is copied as
        /// written.
        /// </summary>
        private readonly Dictionary<string, string> defaultFontSizes = new Dictionary<string, string>
                                                                           {

                                                                               {"xx-small", "8px"},
                                                                               {"x-small", "10px"},
                                                                               {"small", "12px"},
                                                                               {"medium", "14px"},
                                                                               {"large", "18px"},
                                                                               {"x-large", "24px"},
                                                                               {"xx-large", "36px"}
                                                                           };
        /// <summary>
        /// Target tag names treated as paragraph-level. A node whose name, cut at the first
        /// underscore, is listed gets a spacer before it when it has a previous sibling.
        /// ParseNormalElement also treats its styles as paragraph styles: TextAlign is inherited
        /// and the Clone flag is set accordingly.
        /// </summary>
        private readonly List<string> defaultBreakedLineTargetTags = new List<string>
                                                                         {
                                                                             "parastyle", "heading1", "heading2",
                                                                             "heading3", "heading4", "heading5",
                                                                             "heading6", "table"
                                                                         };

        /// <summary>
        /// Advanced once per ParseNormalElement call and reset by ParseXhtmlToXml; its value keeps
        /// custom and merged style names distinct within one run.
        /// </summary>
        private int customStyleCount = 0;
        /// <summary>
        /// Second per-run counter, advanced alongside customStyleCount; its value is appended to a
        /// tag name when that name is already bound to another style.
        /// </summary>
        private int generatedXMLTagCount = 0;

        /// <summary>
        /// Generated XML tag name to style name for the current run, so each emitted tag name
        /// stands for one style. It stays null until ParseXhtmlToXml runs, so reaching
        /// ParseNormalElement through the public ParseHtmlNode requires that call first.
        /// </summary>
        private Dictionary<string, string> xmlTagStyleMap;

        #region Parse XML to XHTML

        /// <summary>
        /// Parses the XML leniently as HTML, rewrites it in place through ParseXmlNodes and returns
        /// the inner markup; input that yields no nodes is returned unchanged. The mapping file is
        /// read again on every call.
        /// </summary>
        public string ParseXmlToXhtml(string sourceContent)
        {
            // Keyed by lowercase target tag name, valued with the XHTML tag that maps to it.
            Dictionary<string, string> parserTagMapping = GetParserXmlTagItems();
            HtmlDocument doc = new HtmlDocument {OptionFixNestedTags = true};
            doc.LoadHtml(sourceContent);
            if (doc.DocumentNode != null && doc.DocumentNode.HasChildNodes)
            {
                ParseXmlNodes(parserTagMapping, doc.DocumentNode);
                return doc.DocumentNode.InnerHtml;
            }
            return sourceContent;
        }

        /// <summary>
        /// Walks the children of parentNode depth-first, renaming each mapped element back to its
        /// XHTML tag. Lookups use the element name before its first underscore, which drops the
        /// page id and counter suffixes added in the forward direction, e.g. parastyle_42_7 looks
        /// up parastyle.
        /// </summary>
        public void ParseXmlNodes(Dictionary<string, string> xmlParserMapping, HtmlNode parentNode)
        {
            int nodeCount = parentNode.ChildNodes.Count;
            if (nodeCount > 0)
            {
                // Removal waits until the sibling walk ends, because removing a node mid-walk
                // would cut its NextSibling link.
                List<HtmlNode> needRemoveNodes = new List<HtmlNode>();
                HtmlNode node = parentNode.ChildNodes[0];
                do
                {
                    switch (node.NodeType)
                    {
                        case HtmlNodeType.Element:
                            string xmlTagLowerCase = node.OriginalName.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries)[0].ToLowerInvariant();
                            if (xmlParserMapping.ContainsKey(xmlTagLowerCase))
                            {
                                string xhtmlTagLowerCasse = xmlParserMapping[xmlTagLowerCase];
                                if (!string.IsNullOrEmpty(xhtmlTagLowerCasse))
                                {
                                    // Names starting with bold or italic take the mapped tag name;
                                    // the segments after the first underscore are the page id and
                                    // counter added in the forward direction.
                                    if (node.OriginalName.ToLowerInvariant().StartsWith("bold") || node.OriginalName.ToLowerInvariant().StartsWith("italic"))
                                    {
                                        node.Name = xhtmlTagLowerCasse;
                                    }
                                    else if (node.OriginalName.ToLowerInvariant().StartsWith("entry"))
                                    {

                                        // Table cells get their mapped name back, the saved inline
                                        // CSS in place of the style-name attribute, and span
                                        // attributes rebuilt from column names and row counts.
                                        node.Name = xhtmlTagLowerCasse;

                                        // Drops the style-name attribute written in the forward
                                        // direction, then restores the original inline CSS from
                                        // style_old if it was saved.
                                        node.Attributes.Remove("style");
                                        HtmlAttribute oldStyleAttribute = node.Attributes["style_old"];
                                        if (oldStyleAttribute != null)
                                        {
                                            node.Attributes.Add("style", oldStyleAttribute.Value);
                                            node.Attributes.Remove("style_old");
                                        }

                                        if (node.HasAttributes)
                                        {
                                            if (node.Attributes["namest"] != null && node.Attributes["nameend"] != null)
                                            {
                                                // Column names have the form c plus a number, so
                                                // Substring(1) yields it: namest c3 and nameend c4
                                                // give colspan 4 - 3 + 1 = 2. A name that does not
                                                // parse counts as 0.
                                                int colStart;
                                                int.TryParse(node.Attributes["namest"].Value.Substring(1), out colStart);
                                                int colEnd;
                                                int.TryParse(node.Attributes["nameend"].Value.Substring(1), out colEnd);

                                                node.Attributes.Remove("namest");
                                                node.Attributes.Remove("nameend");

                                                node.Attributes.Add("colspan", (colEnd - colStart + 1).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                            }

                                            // morerows counts the rows after the cell's own, so
                                            // rowspan is one more.
                                            if (node.Attributes["morerows"] != null)
                                            {
                                                int moreRows;
                                                int.TryParse(node.Attributes["morerows"].Value, out moreRows);
                                                node.Attributes.Remove("morerows");
                                                node.Attributes.Add("rowspan", (moreRows + 1).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                            }
                                        }

                                    }
                                    else
                                    {
                                        string parentTagName = parentNode.OriginalName.ToLowerInvariant();
                                        if (node.OriginalName.ToLowerInvariant().StartsWith("br"))
                                        { //Only remove <br> elements located inside the table
                                            if (parentTagName == "table" || parentTagName == "tbody" || parentTagName == "tr" || parentTagName == "thead" || parentTagName == "tfoot")
                                            {
                                                needRemoveNodes.Add(node);
                                                // Leaves only the switch: the br is neither renamed
                                                // nor restyled, the walk goes on to its next sibling
                                                // and the br is removed after the loop.
                                                break;
                                            }
                                        }
                                        // Any other mapped element is renamed, and its style-name
                                        // attribute is replaced by the saved inline CSS.
                                        node.Name = xhtmlTagLowerCasse;

                                        node.Attributes.Remove("style");
                                        HtmlAttribute oldStyleAttribute = node.Attributes["style_old"];
                                        if (oldStyleAttribute != null)
                                        {
                                            node.Attributes.Add("style", oldStyleAttribute.Value);
                                            node.Attributes.Remove("style_old");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Unmapped elements are removed, but first their children are
                                // cloned and inserted after them in order, so the content moves up
                                // one level. The loop then visits those clones as ordinary
                                // siblings. Spacer elements are removed together with their
                                // contents.
                                needRemoveNodes.Add(node);
                                if (node.HasChildNodes && !string.Equals(node.OriginalName.ToLowerInvariant(), defaultAddtionBreakedLineTag, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    HtmlNode previousNode = node;
                                    foreach (HtmlNode clonedNode in node.ChildNodes.Select(subNode => subNode.Clone()))
                                    {
                                        node.ParentNode.InsertAfter(clonedNode, previousNode);
                                        previousNode = clonedNode;
                                    }

                                    // Clearing the children stops the recursion below from walking
                                    // the originals that were just copied out.
                                    node.RemoveAllChildren();
                                }
                            }
                            break;
                        case HtmlNodeType.Text:
                            // Adjacent text nodes, as left when wrappers are unwrapped side by
                            // side, get a br between them so they stay separate lines; the loop
                            // visits that br next.
                            if (node.NextSibling != null && node.NextSibling.NodeType == HtmlNodeType.Text) //Fix InDesign bug
                            {
                                node.ParentNode.InsertAfter(HtmlNode.CreateNode("<br/>"), node);
                            }
                            break;
                        case HtmlNodeType.Document:
                            //nothing            
                            break;
                    }
                    // Children are handled after their parent; hoisted clones are reached as
                    // siblings, not through this recursion.
                    if (node.HasChildNodes)
                    {
                        ParseXmlNodes(xmlParserMapping, node);
                    }
                    node = node.NextSibling;
                } while (node != null);

                foreach (HtmlNode needRemoveNode in needRemoveNodes)
                {
                    needRemoveNode.Remove();
                }
            }
        }

        #endregion

        #region Parse XHTML to XML

        /// <summary>
        /// Loads the XHTML, rewrites the tree in place and writes each top-level node to writer;
        /// content that yields no nodes writes nothing. New custom and merged styles are added to
        /// styleDefinitions (name to definition) and definedStyleMap (serialized definition to
        /// name). Callers that share these dictionaries across properties therefore reuse equal
        /// styles. tableDefaultWidth is split evenly among each table's columns.
        /// </summary>
        public void ParseXhtmlToXml(string pageContentId, string sourcePropertyName, string sourceContent, XmlWriter writer, Dictionary<string, StyleDefinition> styleDefinitions, Dictionary<string, string> definedStyleMap, double tableDefaultWidth)
        {
            Dictionary<string, ParserTagItem> parserTagMapping = GetParsedXhtmlTagItems();

            HtmlDocument doc = new HtmlDocument
            {
                OptionFixNestedTags = true,
                OptionWriteEmptyNodes = false,
            };
            doc.LoadHtml(sourceContent);

            if (doc.DocumentNode != null && doc.DocumentNode.HasChildNodes)
            {

                // Counters and the tag-style map are per run, so generated names are numbered from
                // 1 for each conversion.
                customStyleCount = 0;
                generatedXMLTagCount = 0;
                xmlTagStyleMap = new Dictionary<string, string>();

                ParseHtmlNode(pageContentId, sourcePropertyName, parserTagMapping, doc.DocumentNode, ref styleDefinitions, ref definedStyleMap, tableDefaultWidth);
                // The document node itself is not passed, so no XML declaration is written here,
                // only the converted nodes.
                foreach (HtmlNode rootChileNode in doc.DocumentNode.ChildNodes)
                {
                    WriteNodeContentTo(rootChileNode, writer);
                }
            }
        }


        /// <summary>
        /// Walks the children of parentNode, converting mapped elements through the handlers below
        /// and wrapping text in noxhtml elements. Html Agility Pack treats noxhtml as a CDATA
        /// element, which WriteNodeContentTo writes as a CDATA section. Mapping keys are compared
        /// case-sensitively with OriginalName; an element with no key keeps its name and is not
        /// descended into. Handlers call back here for their children.
        /// </summary>
        public void ParseHtmlNode(string pageContentId, string sourcePropertyName, Dictionary<string, ParserTagItem> xhtmlParserMapping, HtmlNode parentNode, ref Dictionary<string, StyleDefinition> styleDefinitions, ref Dictionary<string, string> definedStyleMap, double tableDefaultWidth)
        {
            if (parentNode.HasChildNodes)
            {
                HtmlNode node = parentNode.ChildNodes[0];
                List<HtmlNode> needRemoveNodes = new List<HtmlNode>();
                do
                {
                    HtmlNode replaceNode = null;
                    switch (node.NodeType)
                    {
                        case HtmlNodeType.Element:
                            // Mapped elements are dispatched as br, table, list (ul, ol and li
                            // keep their names and their children are not walked, so text in them
                            // stays unwrapped), table parts, and everything else.
                            if (xhtmlParserMapping.ContainsKey(node.OriginalName))
                            {
                                ParserTagItem tagItem = xhtmlParserMapping[node.OriginalName];
                                // A br after text or a CDATA element is dropped, because the text
                                // case has already appended its newline to the preceding noxhtml
                                // wrapper, which is now the previous sibling. A br with no such
                                // element before it, such as a leading line break, becomes a
                                // noxhtml newline of its own.
                                if (node.OriginalName == "br")
                                {
                                    HtmlNode previousNode = node.PreviousSibling;
                                    if (previousNode != null && (previousNode.NodeType == HtmlNodeType.Text || HtmlNode.IsCDataElement(previousNode.OriginalName)) && !needRemoveNodes.Contains(previousNode))
                                    {
                                        needRemoveNodes.Add(node);
                                    }
                                    else // ignore phần text bắt đầu bằng xuống hàng
                                    {
                                        replaceNode = HtmlNode.CreateNode("<noxhtml>\n</noxhtml>");
                                        parentNode.ReplaceChild(replaceNode, node);
                                    }
                                }
                                else if (node.OriginalName == "table")
                                {
                                    ParseTableElement(pageContentId, sourcePropertyName, xhtmlParserMapping, ref node, ref styleDefinitions, ref definedStyleMap, tagItem, tableDefaultWidth);
                                }
                                else if (node.OriginalName == "ul" || node.OriginalName == "ol" || node.OriginalName == "li")
                                {
                                }
                                else if (IsBelongTable(node))
                                {
                                    // tr, td, th, thead, tfoot and tbody are matched by their
                                    // current Name, which has not been renamed yet at this point.
                                    ParseElementBelongTable(pageContentId, sourcePropertyName, xhtmlParserMapping, ref node, ref styleDefinitions, ref definedStyleMap, tagItem, tableDefaultWidth);
                                }
                                else
                                {
                                    ParseNormalElement(pageContentId, sourcePropertyName, xhtmlParserMapping, ref node, ref styleDefinitions, ref definedStyleMap, tagItem, tableDefaultWidth);
                                }
                            }
                            else
                            {
                                //Doesn't need convert
                            }
                            break;
                        case HtmlNodeType.Text:
                            string parentNodeNameLower = parentNode.OriginalName.ToLowerInvariant();
                            // A text node holding only a newline, as found between block tags, is
                            // dropped.
                            if (node.InnerText == "\n")
                            {
                                needRemoveNodes.Add(node);
                            }
                            else
                            {
                                HtmlNode nextSibling = node.NextSibling;
                                // Decoding lets entities such as &amp; reach the CDATA output as
                                // &, since CDATA content is written as is.
                                string innerText = HttpUtility.HtmlDecode(node.InnerText);
                                // When a br follows, its newline is folded into this wrapper, and
                                // the br case then drops the br itself.
                                if (nextSibling != null && nextSibling.NodeType == HtmlNodeType.Element && nextSibling.OriginalName == "br")
                                {
                                    replaceNode = HtmlNode.CreateNode(string.Format("<noxhtml>{0}\n</noxhtml>", innerText));
                                    parentNode.ReplaceChild(replaceNode, node);
                                }
                                else
                                {
                                    replaceNode = HtmlNode.CreateNode(string.Format("<noxhtml>{0}</noxhtml>", innerText));
                                    parentNode.ReplaceChild(replaceNode, node);
                                }
                            }
                            break;
                        case HtmlNodeType.Document:
                            //nothing empty
                            break;
                    }

                    // The walk continues from the replacement, because a replaced node has left
                    // the tree.
                    HtmlNode selectedNode = replaceNode ?? node;

                    if (selectedNode.NodeType == HtmlNodeType.Element || selectedNode.NodeType == HtmlNodeType.Text)
                    {
                        if (selectedNode.ParentNode != null)
                        {
                            HtmlNode previousNode = selectedNode.PreviousSibling;
                            if (previousNode != null)
                            {
                                // Paragraph-level nodes that are not first among their siblings
                                // get a spacer element with a newline before them, so blocks start
                                // on a new line. The name is cut at the first underscore, so
                                // heading2_42 matches heading2; tables keep the name table and
                                // match too. Since the spacer goes before the current node, this
                                // walk never visits it.
                                if (defaultBreakedLineTargetTags.Contains(selectedNode.OriginalName.ToLowerInvariant().Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries)[0]))
                                {
                                    selectedNode.ParentNode.InsertBefore(HtmlNode.CreateNode(string.Format("<{0}><noxhtml>\n</noxhtml></{0}>", defaultAddtionBreakedLineTag)), selectedNode);
                                }
                            }
                        }
                    }
                    node = selectedNode.NextSibling;
                } while (node != null);

                foreach (HtmlNode needRemoveNode in needRemoveNodes)
                {
                    needRemoveNode.Remove();
                }
            }
        }

        /// <summary>
        /// Compares the current Name with the table parts handled by ParseElementBelongTable; the
        /// list is rebuilt on every call.
        /// </summary>
        private bool IsBelongTable(HtmlNode node)
        {
            List<string> belongTableTagNames = new List<string> { "tr", "td", "th", "thead", "tfoot", "tbody" };
            return belongTableTagNames.Contains(node.Name.ToLowerInvariant());
        }

        /// <summary>
        /// Renames node to its target tag plus the page id and resolves one style name for it from
        /// three inputs. These are the configured style for the tag (origin), the style named by
        /// the parent's style attribute (current), and the node's inline CSS. Origin and current
        /// are merged first, and inline CSS then yields a custom style based on whichever of
        /// merged, origin or current exists. Equal styles are found through their serialized form
        /// and reused by name.
        /// </summary>
        private void ParseNormalElement(string pageContentId, string sourcePropertyName, Dictionary<string, ParserTagItem> xhtmlParserMapping, ref HtmlNode node, ref Dictionary<string, StyleDefinition> styleDefinitions, ref Dictionary<string, string> definedStyleMap, ParserTagItem parserTag, double tableDefaultWidth)
        {
            // Both counters advance on every call, even when no new style or tag name is produced,
            // so suffixes within a run can skip numbers.
            int styleIndex = ++customStyleCount;
            int generatedTagIndex = ++generatedXMLTagCount;
            node.Name = parserTag.TargetTagName + "_" + pageContentId;
            bool isParagraphStyle = defaultBreakedLineTargetTags.Contains(parserTag.TargetTagName.ToLowerInvariant());

            //Try get style definition from OriginElement element
            StyleDefinition originStyle = null;
            // originStyle stays null when the configured style name has no definition yet.
            styleDefinitions.TryGetValue(parserTag.StyleName, out originStyle);

            StyleDefinition currentStyle = null;
            StyleDefinition mergeStyle = null;

            //Try get current style definition from class attribute which inherited from InDesign document/tables.  
            HtmlNode parentNode = node.ParentNode;
            // The parent's style attribute holds a style name, not CSS, because this method sets
            // it on each converted parent before walking its children. Table parts have theirs
            // removed, so rows and cells give no current style.
            if (parentNode != null && parentNode.HasAttributes)
            {
                HtmlAttribute parentStyleAttribute = parentNode.Attributes["style"];
                if (parentStyleAttribute != null && !string.IsNullOrEmpty(parentStyleAttribute.Value))
                {
                    styleDefinitions.TryGetValue(parentStyleAttribute.Value, out currentStyle);
                }
            }

            //Merge origin & current style
            if (originStyle != null && currentStyle != null)
            {
                // The parent's style is the base and the configured style overrides it.
                // CombineStyle returns null when nothing is inherited from the parent, and the
                // configured style is then used on its own.
                mergeStyle = CombineStyle(currentStyle, originStyle, styleIndex, isParagraphStyle);
            }

            string styleName;
            HtmlAttribute styleAttribute = node.Attributes["style"];
            if (styleAttribute != null) //has custom inline style
            {
                // The original CSS is kept in style_old for the way back; an existing style_old is
                // left alone, so the first saved value wins.
                HtmlAttribute styleOldAttribute = node.Attributes["style_old"];
                if (styleOldAttribute == null)
                {
                    node.Attributes.Add("style_old", styleAttribute.Value);
                }
                node.Attributes.Remove("style");

                StyleDefinition customStyle;
                if (mergeStyle != null)
                {
                    customStyle = mergeStyle.Clone(!isParagraphStyle);
                    // The copy's name joins the property name, the base style name and the
                    // counter, e.g. Body_Custom_Normal_5 for property Body, base Normal and count
                    // 5.
                    customStyle.Name = string.Format("{0}_Custom_{1}_{2}",sourcePropertyName, mergeStyle.Name, styleIndex);
                }
                else if (originStyle != null)
                {
                    customStyle = originStyle.Clone(!isParagraphStyle);
                    customStyle.Name = string.Format("{0}_Custom_{1}_{2}", sourcePropertyName, originStyle.Name, styleIndex);
                }
                else if (currentStyle != null)
                {
                    customStyle = currentStyle.Clone(!isParagraphStyle);
                    customStyle.Name = string.Format("{0}_Custom_{1}_{2}", sourcePropertyName, currentStyle.Name, styleIndex);
                }
                else
                {
                    customStyle = new StyleDefinition();
                    customStyle.Name = string.Format("{0}_Custom_Style_{1}", sourcePropertyName, styleIndex);
                }

                string customStyleName = string.Empty;
                // Declarations are split on semicolons and then on colons, and only pairs with
                // exactly two parts are used, so a value containing a colon is skipped. Only
                // font-family, font-size, color, font-weight and font-style take effect.
                string[] definitions = styleAttribute.Value.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string definition in definitions)
                {
                    string[] keyValue = definition.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                    if (keyValue.Length == 2)
                    {
                        string attr = keyValue[0].Trim();
                        string attrVal = keyValue[1].Trim();
                        switch (attr.ToLowerInvariant())
                        {
                            case "font-family":
                                customStyle.FontFamily = attrVal;
                                break;
                            case "font-size":
                                string toPx;
                                if (defaultFontSizes.TryGetValue(attrVal, out toPx))
                                {
                                    customStyle.FontSize = toPx;
                                }
                                else
                                {
                                    customStyle.FontSize = attrVal;
                                }
                                break;
                            case "color":
                                customStyle.Color = attrVal;
                                break;
                            case "font-weight":
                            case "font-style":
                                // Weight and style accumulate in customStyleName across
                                // declarations, so bold followed by italic gives Bold, then Bold
                                // Italic.
                                customStyleName = ConvertToStandardIDFontStyle(attrVal, customStyleName);
                                break;
                            default:
                                break;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(customStyleName))
                {
                    // The inline font style is merged into the base one, e.g. base Italic with
                    // inline Bold gives Bold Italic.
                    customStyle.FontStyle = CombineFontStyle(customStyle.FontStyle, customStyleName);
                }

                // The serialized definition is the identity key. If an equal style already exists
                // under any name, that name is reused and this copy is discarded; otherwise the
                // copy is registered in both dictionaries.
                string customStyleInfo = customStyle.GetSerializeInfo();
                if (definedStyleMap.ContainsKey(customStyleInfo)) //exist custom style
                {
                    styleName = definedStyleMap[customStyleInfo];
                }
                else
                {
                    styleName = customStyle.Name;
                    styleDefinitions.Add(customStyle.Name, customStyle);
                    definedStyleMap.Add(customStyleInfo, customStyle.Name);
                }
            }
            else
            {
                // Without inline CSS, the merged style is reused or registered by the same
                // identity check. With no merge, the configured style name is used directly, even
                // when styleDefinitions has no entry for it.
                node.Attributes.Remove("style");
                if (mergeStyle != null)
                {
                    string definedStyleInfo = mergeStyle.GetSerializeInfo();
                    if (definedStyleMap.ContainsKey(definedStyleInfo))
                    {
                        styleName = definedStyleMap[definedStyleInfo];
                    }
                    else
                    {
                        // A name already taken by another property's merged style gets the
                        // property name in front, as custom style names have.
                        if (styleDefinitions.ContainsKey(mergeStyle.Name))
                        {
                            mergeStyle.Name = string.Format("{0}_{1}", sourcePropertyName, mergeStyle.Name);
                        }
                        styleName = mergeStyle.Name;
                        styleDefinitions.Add(mergeStyle.Name, mergeStyle);
                        definedStyleMap.Add(definedStyleInfo, mergeStyle.Name);
                    }
                }
                else
                {
                    styleName = parserTag.StyleName;
                }
            }

            // Each tag name in the output stands for one style. A name already bound to a
            // different style gets the tag counter appended, e.g. parastyle_42 bound to Normal
            // becomes parastyle_42_7 for another style, while a name bound to the same style is
            // kept. An empty style name adds neither an attribute nor a binding.
            if (!string.IsNullOrEmpty(styleName))
            {
                if (xmlTagStyleMap.ContainsKey(node.Name))
                {
                    string mapStyle = xmlTagStyleMap[node.Name];
                    if (mapStyle != styleName)
                    {
                        node.Name = string.Format("{0}_{1}", node.Name, generatedTagIndex);
                        xmlTagStyleMap.Add(node.Name, styleName);
                    }
                }
                else
                {
                    xmlTagStyleMap.Add(node.Name, styleName);
                }
                node.Attributes.Add("style", styleName);
            }

            // Children are walked after the style attribute is set, so they see this node's style
            // as their current style.
            if (node.HasChildNodes)
            {
                ParseHtmlNode(pageContentId, sourcePropertyName, xhtmlParserMapping, node, ref styleDefinitions, ref definedStyleMap, tableDefaultWidth);
            }
        }

        /// <summary>
        /// Converts table rows, cells and sections. Cells get column-name and row-count attributes
        /// from their spans. Every part takes its target name with no page id and no style
        /// attribute, so children of cells find no parent style. Inline CSS is moved to style_old
        /// for the way back.
        /// </summary>
        private void ParseElementBelongTable(string pageContentId, string sourcePropertyName, Dictionary<string, ParserTagItem> xhtmlParserMapping, ref HtmlNode node, ref Dictionary<string, StyleDefinition> styleDefinitions, ref Dictionary<string, string> definedStyleMap, ParserTagItem parserTag, double tableDefaultWidth)
        {
            if (node.OriginalName.ToLowerInvariant() == "td" || node.OriginalName.ToLowerInvariant() == "th")
            {
                if (node.HasAttributes)
                {
                    if (node.Attributes["colspan"] != null)
                    {
                        int colSpan = 0;
                        int.TryParse(node.Attributes["colspan"].Value, out colSpan);
                        colSpan = colSpan > 0 ? colSpan : 1;
                        // The column position is the cell's index among its td and th siblings,
                        // counting those already renamed to the target name, so the third cell
                        // with colspan 2 gets namest c3 and nameend c4. A colspan that does not
                        // parse or is not positive counts as 1, and the colspan attribute itself
                        // stays on the node.
                        int index = node.ParentNode.ChildNodes.Where(c => c.OriginalName.ToLowerInvariant() == "th" || c.OriginalName.ToLowerInvariant() == "td" || c.OriginalName == parserTag.TargetTagName).ToList().IndexOf(node);
                        if (index > -1)
                        {
                            node.Attributes.Add("namest", "c" + (index + 1));
                            node.Attributes.Add("nameend", "c" + (index + colSpan));
                        }
                    }

                    // morerows carries the rows the cell spans after its own, the rowspan less
                    // one, with a rowspan that does not parse or is not positive counting as 1;
                    // ParseXmlNodes turns it back into rowspan.
                    if (node.Attributes["rowspan"] != null)
                    {
                        int rowSpan = 0;
                        int.TryParse(node.Attributes["rowspan"].Value, out rowSpan);
                        rowSpan = rowSpan > 0 ? rowSpan : 1;
                        node.Attributes.Add("morerows", ((rowSpan - 1).ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    }
                }
            }

            node.Name = parserTag.TargetTagName;


            HtmlAttribute styleAttribute = node.Attributes["style"];
            if (styleAttribute != null)
            {
                HtmlAttribute styleOldAttribute = node.Attributes["style_old"];
                if (styleOldAttribute == null)
                {
                    node.Attributes.Add("style_old", styleAttribute.Value);
                }
                node.Attributes.Remove("style");
            }
            else
            {
                node.Attributes.Remove("style");
            }

            if (node.HasChildNodes)
            {
                ParseHtmlNode(pageContentId, sourcePropertyName, xhtmlParserMapping, node, ref styleDefinitions, ref definedStyleMap, tableDefaultWidth);
            }
        }

        /// <summary>
        /// Rebuilds a table as table, then tgroup with a cols attribute, one colspec per column and
        /// then the converted rows. The table element keeps its own name.
        /// </summary>
        private void ParseTableElement(string pageContentId, string sourcePropertyName, Dictionary<string, ParserTagItem> xhtmlParserMapping, ref HtmlNode node, ref Dictionary<string, StyleDefinition> styleDefinitions, ref Dictionary<string, string> definedStyleMap, ParserTagItem parserTag, double tableDefaultWidth)
        {
            // Columns are counted before the children are converted, because conversion renames
            // tr, td and th and CountTableColumn looks for those names.
            int cols = CountTableColumn(node);

            ParseHtmlNode(pageContentId, sourcePropertyName, xhtmlParserMapping, node, ref styleDefinitions, ref definedStyleMap, tableDefaultWidth);

            HtmlNode tgroup = HtmlNode.CreateNode(string.Format(@"<tgroup cols=""{0}""></tgroup>", cols));
            if (cols > 0)
            {
                // Columns share the width evenly: a tableDefaultWidth of 480 with 3 columns gives
                // colspecs c1 to c3, each with colwidth 160pt. With 0 columns the tgroup gets cols
                // 0 and no colspec.
                double colWith = tableDefaultWidth / cols;
                for (int i = 0; i < cols; i++)
                {
                    tgroup.AppendChild(HtmlNode.CreateNode(string.Format(System.Globalization.CultureInfo.InvariantCulture, @"<colspec colname=""c{0}"" colwidth=""{1}pt""></colspec>", i + 1, colWith)));
                }
            }
            // The converted children are cloned into tgroup before the originals are cleared, so
            // the table ends up holding only tgroup.
            tgroup.AppendChildren(node.Clone().ChildNodes);

            node.RemoveAllChildren();
            node.AppendChild(tgroup);
        }

        /// <summary>
        /// Counts the columns of the first row it reaches. From the table's first child it skips
        /// non-element nodes and descends into the first child of any element that is not tr, such
        /// as tbody or thead. On reaching a tr it sums the cells, each counting its numeric colspan
        /// or 1, so td, td colspan 2 and th give 4. Returns 0 when no tr is reached this way.
        /// </summary>
        private int CountTableColumn(HtmlNode node)
        {
            int columnCount = 0;
            HtmlNode trNode = node.FirstChild;
            while (trNode != null)
            {
                if (trNode.NodeType == HtmlNodeType.Element)
                {
                    if (trNode.Name.ToLowerInvariant() == "tr")
                    {
                        foreach (HtmlNode colNode in trNode.ChildNodes)
                        {
                            if (colNode.Name.ToLowerInvariant() == "td" || colNode.Name.ToLowerInvariant() == "th")
                            {
                                if (colNode.HasAttributes && colNode.Attributes["colspan"] != null)
                                {
                                    int colSpan = 0;
                                    if (int.TryParse(colNode.Attributes["colspan"].Value, out colSpan))
                                    {
                                        columnCount += colSpan;
                                        continue;
                                    }
                                }
                                columnCount++;
                            }
                        }
                        break;
                    }
                    trNode = trNode.FirstChild;
                }
                else
                {
                    trNode = trNode.NextSibling;
                }
            }

            return columnCount;
        }

        /// <summary>
        /// Adds one CSS font-weight or font-style value to an accumulated font style name. bold and
        /// bolder strip Regular and put Bold first; italic and oblique strip Regular and put Italic
        /// last. Any other value, numeric weights included, appends Regular. Starting from empty,
        /// normal then bold gives Regular, then Bold.
        /// </summary>
        private static string ConvertToStandardIDFontStyle(string attrVal, string oldFontStyle)
        {
            StringBuilder fontStyleBuilder = new StringBuilder(oldFontStyle);

            if (attrVal == "bold" || attrVal == "bolder")
            {
                if (oldFontStyle.Contains("Regular"))
                {
                    fontStyleBuilder.Replace("Regular", "");
                }
                fontStyleBuilder.Insert(0, "Bold ");
            }
            else if (attrVal == "italic" || attrVal == "oblique")
            {
                if (oldFontStyle.Contains("Regular"))
                {
                    fontStyleBuilder.Replace("Regular", "");
                }
                fontStyleBuilder.Append(" Italic");
            }
            else  //normal or others
            {
                fontStyleBuilder.Append(" Regular");
            }

            return fontStyleBuilder.ToString().Trim();
        }

        /// <summary>
        /// Builds a style that takes each property from childStyle and falls back to parentStyle
        /// where the child's value, read as a string, is empty. FontStyle is also merged word by
        /// word when both sides are set and neither is Regular. TextAlign is inherited only for
        /// paragraph styles. Returns null when nothing was inherited or merged; otherwise the name
        /// gets the index appended, e.g. Heading1_5.
        /// </summary>
        private static StyleDefinition CombineStyle(StyleDefinition parentStyle, StyleDefinition childStyle, int index, bool isParagraphStyle)
        {
            StyleDefinition combinedStyle = new StyleDefinition();
            bool isCombined = false;
            var properties = typeof(StyleDefinition).GetProperties();
            foreach (var property in properties)
            {
                string parentValue = property.GetValue(parentStyle) as string;
                string childValue = property.GetValue(childStyle) as string;
                //Character Style inherited from Paragraph Style, Paragraph Style inherited from Heading Style
                property.SetValue(combinedStyle, childValue);
                if (property.Name == "FontStyle")
                {
                    if (string.IsNullOrEmpty(childValue) && !string.IsNullOrEmpty(parentValue))
                    {
                        // childValue is empty => FontStyle = parentStyle.FontStyle
                        property.SetValue(combinedStyle, parentValue);
                        isCombined = true;
                    }
                    else
                    {                        
                        if (!string.IsNullOrEmpty(childValue) && !string.IsNullOrEmpty(parentValue))
                        {
                            // childValue and parentValue is not null or Space => cal combine childStyle,parentStyle =>in:(Italic_Heading 1) + Bold(DB_Entry) => result:Bold Italic 
                            if (childValue != "Regular" && parentValue != "Regular")
                            {
                                // A word found in both styles is removed, and a parent-only word
                                // is added, Bold at the front and others at the end. So parent
                                // Italic with child Bold gives Bold Italic, and parent Bold Italic
                                // with child Bold gives Italic.
                                string[] parentStyleNames = parentValue.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                                List<string> childStyleNames = new List<string>(childValue.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries));
                                foreach (string parentStyleName in parentStyleNames)
                                {
                                    if (childStyleNames.Contains(parentStyleName))
                                    {
                                        childStyleNames.Remove(parentStyleName);
                                    }
                                    else
                                    {
                                        if (parentStyleName == "Bold")
                                        {
                                            childStyleNames.Insert(0, parentStyleName);
                                        }
                                        else
                                        {
                                            childStyleNames.Add(parentStyleName);
                                        }
                                    }
                                    isCombined = true;
                                }

                                if (isCombined)
                                {
                                    property.SetValue(combinedStyle, string.Join(" ", childStyleNames));
                                }
                            }
                        }
                    }
                }
                else if (property.Name == "TextAlign")
                {
                    if (isParagraphStyle && (string.IsNullOrEmpty(childValue) && !string.IsNullOrEmpty(parentValue)))
                    {
                        property.SetValue(combinedStyle, parentValue);
                        isCombined = true;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(childValue) && !string.IsNullOrEmpty(parentValue))
                    {                        
                        property.SetValue(combinedStyle, parentValue);
                        isCombined = true;
                    }
                }
            }
            if (isCombined)
            {
                combinedStyle.Name = string.Format("{0}_{1}", combinedStyle.Name, index);
                return combinedStyle;
            }
            return null;
        }

        /// <summary>
        /// Merges an inline font style into a base one. An empty inline value keeps the base, and
        /// when the base is empty or either side is Regular the inline value is returned as is.
        /// Otherwise words combine as in CombineStyle, so base Bold with inline Bold Italic gives
        /// Italic.
        /// </summary>
        private static string CombineFontStyle(string parentFontStyle, string childFontStyle)
        {
            if (string.IsNullOrEmpty(childFontStyle) && !string.IsNullOrEmpty(parentFontStyle))
            {
                return parentFontStyle;
            }
            if ((!string.IsNullOrEmpty(childFontStyle) && !string.IsNullOrEmpty(parentFontStyle)) && childFontStyle != "Regular" && parentFontStyle != "Regular")
            {
                string[] parentStyleNames = parentFontStyle.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                List<string> childStyleNames = new List<string>(childFontStyle.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries));
                foreach (string parentStyleName in parentStyleNames)
                {
                    if (childStyleNames.Contains(parentStyleName))
                    {
                        childStyleNames.Remove(parentStyleName);
                    }
                    else
                    {
                        if (parentStyleName == "Bold")
                        {
                            childStyleNames.Insert(0, parentStyleName);
                        }
                        else
                        {
                            childStyleNames.Add(parentStyleName);
                        }
                    }
                }

                return string.Join(" ", childStyleNames);
            }

            return childFontStyle;
        }

        /// <summary>
        /// Reads the mapping file, resolved to a disk path through the current HttpContext, so it
        /// works only while a request is in progress. Each element read becomes an entry keyed by
        /// its element name, holding its targetTagName and styleName attributes. The first entry
        /// for a name wins, and a missing attribute leaves null.
        /// </summary>
        private Dictionary<string, ParserTagItem> GetParsedXhtmlTagItems()
        {
            Dictionary<string, ParserTagItem> mapping = new Dictionary<string, ParserTagItem>();

            string configFilePath = System.Web.HttpContext.Current.Server.MapPath(Paths.ToResource(GetType(), "Configs/XHTMLParserMapping.xml"));
            using (FileStream fileStream = new FileStream(configFilePath, FileMode.Open, FileAccess.Read))
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings { IgnoreComments = true };
                using (XmlReader reader = XmlReader.Create(fileStream, readerSettings))
                {
                    reader.Read(); //read root
                    reader.GetAttribute("version");
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            ParserTagItem parserTagItem = new ParserTagItem
                                                              {
                                                                  SourceTagName = reader.Name,
                                                                  TargetTagName = reader.GetAttribute("targetTagName"),
                                                                  StyleName = reader.GetAttribute("styleName")
                                                              };
                            if (!mapping.ContainsKey(parserTagItem.SourceTagName))
                            {
                                mapping.Add(parserTagItem.SourceTagName, parserTagItem);
                            }
                        }
                    }
                }
            }

            return mapping;
        }
        #endregion

        /// <summary>
        /// Builds the reverse lookup from the same file: lowercase targetTagName to source element
        /// name, skipping the element named root. When several source tags share a target, the
        /// first in the file wins, so if b and strong both target bold, bold maps back to b.
        /// </summary>
        private Dictionary<string, string> GetParserXmlTagItems()
        {
            Dictionary<string, string> mapping = new Dictionary<string, string>();
            string configFilePath = System.Web.HttpContext.Current.Server.MapPath(Paths.ToResource(GetType(), "Configs/XHTMLParserMapping.xml"));
            using (FileStream fileStream = new FileStream(configFilePath, FileMode.Open, FileAccess.Read))
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings { IgnoreComments = true };
                using (XmlReader reader = XmlReader.Create(fileStream, readerSettings))
                {
                    reader.Read(); //read root
                    reader.GetAttribute("version");
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name != "root")
                        {
                            if (!mapping.ContainsKey(reader.GetAttribute("targetTagName").ToLowerInvariant()))
                            {
                                mapping.Add(reader.GetAttribute("targetTagName").ToLowerInvariant(), reader.Name);
                            }
                        }
                    }
                }
            }

            return mapping;
        }

        /// <summary>
        /// Serializes an Html Agility Pack node to an XmlWriter recursively. CDATA elements, the
        /// noxhtml text wrappers among them, become CDATA sections of their inner text without
        /// their tag. Other elements keep their name and attributes, and attribute names pass
        /// through GetXmlName so they are valid XML names.
        /// </summary>
        private void WriteNodeContentTo(HtmlNode node, XmlWriter writer)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Document:
                    writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"" + node.OwnerDocument.Encoding.BodyName + "\"");
                    if (node.HasChildNodes)
                    {
                        foreach (HtmlNode childNode in node.ChildNodes.Elements())
                        {
                            WriteNodeContentTo(childNode, writer);
                        }
                    }
                    break;
                case HtmlNodeType.Element:
                    if (HtmlNode.IsCDataElement(node.Name))
                    {
                        writer.WriteCData(node.InnerText);
                        return;
                    }

                    // Name casing follows the document's output options, and the original case
                    // wins when that option is set.
                    string name = node.OwnerDocument.OptionOutputUpperCase ? node.Name.ToUpper() : node.Name;
                    if (node.OwnerDocument.OptionOutputOriginalCase)
                    {
                        name = node.OriginalName;
                    }
                    writer.WriteStartElement(name);
                    if (node.HasAttributes)
                    {
                        foreach (HtmlAttribute attribute in node.Attributes)
                        {
                            writer.WriteAttributeString(HtmlDocument.GetXmlName(attribute.Name), attribute.Value);
                        }
                    }
                    if (node.HasChildNodes)
                    {
                        foreach (HtmlNode subnode in node.ChildNodes)
                        {
                            WriteNodeContentTo(subnode, writer);
                        }
                    }
                    writer.WriteEndElement();
                    break;

                case HtmlNodeType.Comment:
                    var comment = (HtmlCommentNode)node;
                    var value = comment.Comment;
                    // The stored comment includes its <!-- and --> delimiters, 4 and 3 characters
                    // long, which Substring strips before writing.
                    writer.WriteComment(value.Substring(4, value.Length - 7).Replace("--", " --"));
                    break;

                case HtmlNodeType.Text:
                    // WriteString escapes markup characters. Text reaching this case is what
                    // ParseHtmlNode left unwrapped, under unmapped or list elements.
                    writer.WriteString(((HtmlTextNode)node).Text);
                    break;
            }
        }

    }
}
