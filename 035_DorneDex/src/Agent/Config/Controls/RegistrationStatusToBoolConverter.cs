/*
 * Binds a RegistrationStatus to a bool through the parameter lookup of EnumToBoolConverter.
 */
using Net.Tortevik.DorneDex.Defs.Context;
using Net.Tortevik.DorneDex.Defs.Model;
using DorneDex.Agent.Config.Model;
using System.Windows;

namespace DorneDex.Agent.Config.Controls
{
    public class RegistrationStatusToBoolConverter : EnumToBoolConverter<RegistrationStatus>
    {
    }
}
