/*
 * Pairs a success callback with an error callback so both travel as one user state through an
 * asynchronous web request.
 */
using System;

namespace NotificationMessageModule.Data
{
    public class DataLoaderAction<T>
    {
        public DataLoaderAction(Action<T> resultAction, Action errorAction)
        {
            ResultAction = resultAction;
            ErrorAction = errorAction;
        }

        public Action<T> ResultAction { get; private set; }
        public Action ErrorAction { get; private set; }
    }
}
