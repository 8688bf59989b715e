/*
 * Carries an archive's size and compressed size; ToString renders Size 100, CompressedSize 40 as
 * Size: "100"; CompressedSize: "40".
 */
namespace Net.Tortevik.DorneDex.Job.Compression
{
    public class ArchiveAbout
    {
        public long Size { get; set; }
        public long CompressedSize { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: \"{1}\"; {2}: \"{3}\"",
                                 nameof(Size), Size,
                                 nameof(CompressedSize), CompressedSize);
        }
    }
}
