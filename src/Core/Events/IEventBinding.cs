namespace Core.Events
{
    /// <summary>
    /// Handle returned by EventBus&lt;T&gt;.Bind; Unbind removes that one binding.
    /// </summary>
    public interface IEventBinding<T>
    {
        void Unbind();
    }
}
