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
            _observers.Add(observer);
        }

        public void Notify(object arg)
        {
            foreach (Observer observer in _observers)
            {
                observer.Update(arg);
            }
        }
    }
}
