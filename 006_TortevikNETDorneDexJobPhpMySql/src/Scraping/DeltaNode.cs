/*
 * One record parsed from a pipe-delimited partial-page response: its type, id and content.
 */
using System;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping
{
    public class DeltaNode
    {
        public DeltaNodeType Type { get; set; }
        public string Id { get; set; }
        public string Content { get; set; }
    }
}
