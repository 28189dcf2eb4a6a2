namespace Core.Pooling
{
    /// <summary>
    /// Components on pooled objects that reset themselves when PoolManager hands them out or
    /// takes them back.
    /// </summary>
    public interface IPoolable
    {
        void OnSpawn();
        void OnDespawn();
    }
}
