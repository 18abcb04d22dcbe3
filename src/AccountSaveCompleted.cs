namespace mitedex
{
    /// <summary>
    /// Called when AccountManager.Save ends, with the rows inserted or "Nothing to save".
    /// </summary>
    public delegate void AccountSaveCompleted(string Message);
}
