/*
 * Binds a RegistrationStatus to a Visibility through the parameter lookup of
 * EnumToVisibilityConverter.
 */
using System.Security.AccessControl;
using System.Windows;
using Net.Tortevik.DorneDex.Defs.Model;
using DorneDex.Agent.Config.Model;

namespace DorneDex.Agent.Config.Controls
{
    public class RegistrationStatusToVisibilityConverter : EnumToVisibilityConverter<RegistrationStatus>
    {
    }
}
