/*
 * Declares a short-backed feature enumeration with one member, valued 2.
 */
namespace Net.Tortevik.DorneDex.Tools.Feature
{
    public enum FeatureType : short
    {
        SendEmailIfBadConnetion = 2
    }
}
