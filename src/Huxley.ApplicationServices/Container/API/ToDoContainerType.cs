namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>
    /// Which part of the to-do list a processed container acts on.
    /// </summary>
    public enum ToDoContainerType
    {
            RecurringTransaction,
        RecurringSales,
        ContactAlert
    }
}
