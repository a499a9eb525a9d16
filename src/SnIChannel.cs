// The channel a playing SnISound returns.
public interface SnIChannel
{
}
