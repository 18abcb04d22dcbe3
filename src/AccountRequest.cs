namespace mitedex
{
    /// <summary>
    /// What AccountManager's select handlers do once their data is in: nothing more, or begin an
    /// import.
    /// </summary>
    public enum AccountRequest { GetExisting, Import }
}
