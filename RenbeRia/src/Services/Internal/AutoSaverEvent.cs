namespace RenbeRia.Services.Internal
{
    using System;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Событие, синхронизированное с контекстом API
    /// </summary>
    internal class AutoSaverEvent : IExternalEventHandler
    {
        private readonly ExternalEvent _exEvent;

        private Action _doAction;

        /// <summary>
        /// Create a new instance of the <see cref="AutoSaverEvent"/> class.
        /// </summary>
        public AutoSaverEvent()
        {
            // The handler registers itself, so Revit calls Execute on this instance whenever Run
            // raises the event.
            _exEvent = ExternalEvent.Create(this);
        }

        /// <summary>
        /// Set the action to be executed and raise the external event.
        /// </summary>
        public void Run(Action doAction)
        {
            _doAction = doAction;
            // Execute runs later in Revit's API context. A second Run before then replaces the
            // stored action, so only the latest action is invoked.
            _exEvent.Raise();
        }

        /// <summary>
        /// The method called in the API context
        /// when this external event is raised.
        /// Invokes the current action.
        /// </summary>
        /// <param name="app"></param>
        public void Execute(UIApplication app)
        {
            // Nothing runs while no action is stored.
            _doAction?.Invoke();
        }

        /// <summary>
        /// The required IExternalEventHandler.GetName method.
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            return "AutoSaverEvent";
        }
    }
}
