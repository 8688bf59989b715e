/*
 * Splits the text of a partial-page (MS Ajax) response into typed records and looks up
 * update-panel bodies by id. The records are parsed on the first read of DeltaNodes and cached in
 * the protected field. GetUpdatePanelById reads through that property and wraps the matching
 * record's content as a new HtmlContent.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping
{
    public class MsAjaxContent : HtmlContent
    {
        public MsAjaxContent(string html) 
            : base(html)
        {

        }

        protected List<DeltaNode> deltaNodes;
        public List<DeltaNode> DeltaNodes
        {
            get 
            {
                if (deltaNodes == null)
                {
                    deltaNodes = new List<DeltaNode>();
                    var content = this.Content;

                    try
                    {
                        while (true)
                        {
                            // Each record has the form size|type|id|content, where size is the
                            // length of content in characters. The greedy last group captures this
                            // record's content plus every record after it. For example,
                            // "3|updatePanel|a|abc|2|updatePanel|b|zz|" gives size 3 and content
                            // "abc", and the rest is "2|updatePanel|b|zz|".
                            var m = content.Match(@"^(?'size'\d+)\|(?'type'[^\|]*)\|(?'id'[^\|]*)\|(?'content'.*)$");

                            if (!m.Success)
                                break;

                            int size = int.Parse(m.Groups["size"].Value);

                            deltaNodes.Add(new DeltaNode()
                            {
                                Type = (DeltaNodeType)Enum.Parse(typeof(DeltaNodeType), m.Groups["type"].Value, true),
                                Id = m.Groups["id"].Value,
                                Content = m.Groups["content"].Value.Substring(0, size)
                            });

                            // Skips the content plus the pipe that closes it. When nothing is
                            // left, the next match fails and the loop ends.
                            content = m.Groups["content"].Value.Substring(size + 1);
                        }
                    }
                    catch
                    {
                        // Any failure in the loop becomes this FormatException, without the
                        // original exception attached. Failures include a non-numeric size, an
                        // unknown type name, or a size longer than the remaining text.
                        throw new FormatException("Error parsing Html Content into MS Ajax Content");
                    }
                }

                return deltaNodes; 
            }
        }

        public HtmlContent GetUpdatePanelById(string id)
        {
            DeltaNode deltaNode = null;

            foreach (var n in this.DeltaNodes)
            {
                // Takes the first updatePanel record whose id matches exactly, case-sensitive.
                // Records of other types with the same id are passed over, and null is returned
                // when nothing matches.
                if (n.Type == DeltaNodeType.updatePanel && n.Id == id)
                {
                    deltaNode = n;
                    break;
                }
            }

            if (deltaNode == null)
                return null;

            return new HtmlContent(deltaNode.Content);
        }
    }
}
