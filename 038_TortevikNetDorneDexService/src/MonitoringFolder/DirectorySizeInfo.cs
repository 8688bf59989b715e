/*
 * Models one node of a directory tree with a name, size and limited-access flag. Nodes link up to
 * a parent and down to children, can derive a hashed id from text, and can be listed as one flat
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Tortevik.Net.DorneDex.Service.MonitoringFolder
{
	public class DirectorySizeInfo
    {
        public long Id { get; set; }

        /// <summary>
        /// A node with no Parent reports 0.
        /// </summary>
        public long ParentId => Parent?.Id ?? 0 ;

        public DirectorySizeInfo Parent { get; set; }

        public string Name { get; set; }

        public long Size { get; set; }

        public bool IsLimitedAccess { get; set; }

        public IEnumerable<DirectorySizeInfo> Children { get; set; }

        public void SetIdByString(string s)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(s);

            using (var md5 = new global::Net.Tortevik.DorneDex.Tools.Security.CRC64())
            {
                // The first eight bytes of the CRC64 hash of the UTF-8 text become the id.
                Id = BitConverter.ToInt64(md5.ComputeHash(bytes), 0);
            }
        }

        public IEnumerable<DirectorySizeInfo> Flatten(bool includeSelf = true)
        {
            if (includeSelf)
	            yield return this;

            // Direct children come first. The recursive pass below passes false, so each child is
            // not yielded twice, only its descendants.
            foreach (var subItem in Children)
	            yield return subItem;

            foreach (var item in Children)
            foreach (var subItem in item.Flatten(false))
                yield return subItem;
        }

    }
}
