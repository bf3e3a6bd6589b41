using System.Collections.Generic;

namespace ZENRATEC.VSClient.DesignPattern.Observer
{
	/// <summary>
	/// Keeps the attached observers and passes each notification to all of them, in the order
	/// they were attached.
	/// </summary>
	public class Subject
	{
		private List<Observer> _observers = new List<Observer>();

		public void Attach(Observer observer)
		{
			lock (_observers)
			{
				_observers.Add(observer);
			}
		}

		public void Notify(object arg)
		{
			List<Observer> observers;
			lock (_observers)
			{
				observers = new List<Observer>(_observers);
			}
			foreach (Observer observer in observers)
			{
				observer.Update(arg);
			}
		}
	}
}
