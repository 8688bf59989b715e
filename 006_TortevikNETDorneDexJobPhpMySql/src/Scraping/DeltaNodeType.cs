/*
 * Names twenty-one node kinds with explicit values 0 through 20, in declaration order.
 */
namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping
{
    public enum DeltaNodeType
    {
        /// <summary>
        /// Each value is written out, so reordering the members leaves the integer each name stands
        /// for unchanged.
        /// </summary>
        updatePanel = 0,
        hiddenField = 1,
        arrayDeclaration = 2,
        scriptBlock = 3,
        scriptStartupBlock = 4,
        expando = 5,
        onSubmit = 6,
        asyncPostBackControlIDs = 7,
        postBackControlIDs = 8,
        updatePanelIDs = 9,
        asyncPostBackTimeout = 10,
        childUpdatePanelIDs = 11,
        panelsToRefreshIDs = 12,
        formAction = 13,
        dataItem = 14,
        dataItemJson = 15,
        scriptDispose = 16,
        pageRedirect = 17,
        error = 18,
        pageTitle = 19,
        focus = 20
    }
}
