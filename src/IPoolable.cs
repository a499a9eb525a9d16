// An object PoolManager can store; the pool is chosen by name.
public interface IPoolable
{
	string getPoolName();
}
