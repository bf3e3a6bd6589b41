/*
 * Contract for an observer that takes one untyped argument per Update call.
 */
namespace ZENRATEC.VSClient.DesignPattern.Observer
{
    public interface Observer
	{       
        void Update(object arg);
	}
}
