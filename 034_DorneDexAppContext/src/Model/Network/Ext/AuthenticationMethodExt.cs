/*
 * Converts authentication methods between the contract enum and the app-context enum by a plain
 * numeric cast. Each member must therefore keep the same underlying value in both enums, and
 * undefined values pass through unchanged.
 */
using ContractAuthenticationMethod = PRINORA.Channel.Contract.DataContract.Network.AuthenticationMethod;


namespace DorneDex.App.Context.Model.Network.Ext
{
    internal static class AuthenticationMethodExt
    {
        internal static AuthenticationMethod ToAppContext(this ContractAuthenticationMethod value)
        {
            return (AuthenticationMethod)value;
        }

        internal static ContractAuthenticationMethod ToAppContract(this AuthenticationMethod value)
        {
            return (ContractAuthenticationMethod)value;
        }
    }
}
