/*
 * Lists the states a transaction can be in, including its outcomes.
 */
namespace DorneDex.Context.Context.Data {
    public enum TransactionState {
        Created,
        Held,
        Commited,
        RolledBack,
        Lost
    }
}
