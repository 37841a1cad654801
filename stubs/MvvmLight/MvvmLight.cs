// Stand-in for MVVM Light (MvvmLightLibs), which no registry here serves. Only the members that the
// installer UI and the utility call, written from their calls: view-model base, relay commands,
// a messenger delivering by exact message type, the notification messages, and a small IoC container
// that serves as CommonServiceLocator's IServiceLocator.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;

namespace GalaSoft.MvvmLight
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private IMessenger messenger;

        protected ViewModelBase() : this(null)
        {
        }

        protected ViewModelBase(IMessenger messenger)
        {
            this.messenger = messenger;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected PropertyChangedEventHandler PropertyChangedHandler
        {
            get { return this.PropertyChanged; }
        }

        protected IMessenger MessengerInstance
        {
            get { return this.messenger ?? Messenger.Default; }
            set { this.messenger = value; }
        }

        /// <summary>
        /// Raises PropertyChanged; null or an empty name means every property.
        /// </summary>
        public virtual void RaisePropertyChanged(string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            this.RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }
}

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute();
        }

        public void Execute(object parameter)
        {
            if (this.CanExecute(parameter))
                this.execute();
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public RelayCommand(Action<T> execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A parameter that is not a T is passed on as default(T), so the string "5" sent to a
            // RelayCommand<int> arrives as 0, whereas MVVM Light converts IConvertible parameters
            // to T first.
            this.execute(parameter is T ? (T)parameter : default(T));
        }
    }
}

namespace GalaSoft.MvvmLight.Messaging
{
    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);
        void Send<TMessage>(TMessage message);
    }

    public class Messenger : IMessenger
    {
        private static Messenger defaultInstance;
        private readonly List<Tuple<object, Type, Delegate>> registrations = new List<Tuple<object, Type, Delegate>>();

        public static Messenger Default
        {
            get { return defaultInstance ?? (defaultInstance = new Messenger()); }
        }

        /// <summary>
        /// Drops the default messenger with all its registrations.
        /// </summary>
        public static void Reset()
        {
            defaultInstance = null;
        }

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (this.registrations)
                this.registrations.Add(Tuple.Create(recipient, typeof(TMessage), (Delegate)action));
        }

        public void Send<TMessage>(TMessage message)
        {
            List<Tuple<object, Type, Delegate>> targets;
            lock (this.registrations)
                targets = this.registrations.Where(r => r.Item2 == typeof(TMessage)).ToList();
            foreach (var target in targets)
                ((Action<TMessage>)target.Item3)(message);
        }
    }

    public class MessageBase
    {
        public MessageBase(object sender = null, object target = null)
        {
            this.Sender = sender;
            this.Target = target;
        }

        public object Sender { get; protected set; }
        public object Target { get; protected set; }
    }

    public class NotificationMessage : MessageBase
    {
        public NotificationMessage(string notification) : this(null, null, notification)
        {
        }

        public NotificationMessage(object sender, string notification) : this(sender, null, notification)
        {
        }

        public NotificationMessage(object sender, object target, string notification) : base(sender, target)
        {
            this.Notification = notification;
        }

        public string Notification { get; private set; }
    }

    public class NotificationMessage<T> : MessageBase
    {
        public NotificationMessage(T content, string notification)
        {
            this.Content = content;
            this.Notification = notification;
        }

        public T Content { get; private set; }
        public string Notification { get; private set; }
    }

    public class NotificationMessageAction<T> : NotificationMessage
    {
        private readonly Action<T> callback;

        public NotificationMessageAction(object sender, object target, string notification, Action<T> callback)
            : base(sender, target, notification)
        {
            this.callback = callback;
        }

        public void Execute(T parameter)
        {
            this.callback(parameter);
        }
    }
}

namespace GalaSoft.MvvmLight.Ioc
{
    /// <summary>
    /// Marks the constructor that SimpleIoc uses when a class has several.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class PreferredConstructorAttribute : Attribute
    {
    }

    /// <summary>
    /// Registered classes are created once, on first request, through their preferred constructor.
    /// </summary>
    public class SimpleIoc : ServiceLocatorImplBase
    {
        private static readonly SimpleIoc defaultInstance = new SimpleIoc();
        private readonly HashSet<Type> registered = new HashSet<Type>();
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static SimpleIoc Default
        {
            get { return defaultInstance; }
        }

        public void Register<TClass>() where TClass : class
        {
            lock (this.instances)
                this.registered.Add(typeof(TClass));
        }

        /// <summary>
        /// The key is ignored, so every request for a type gets the one cached instance, whereas
        /// MVVM Light's SimpleIoc keeps a separate instance per key.
        /// </summary>
        protected override object DoGetInstance(Type serviceType, string key)
        {
            lock (this.instances)
            {
                object instance;
                if (this.instances.TryGetValue(serviceType, out instance))
                    return instance;
                if (!this.registered.Contains(serviceType))
                    throw new ActivationException("Type not registered: " + serviceType.FullName);

                var constructors = serviceType.GetConstructors();
                var constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(PreferredConstructorAttribute))) ?? constructors.Single();
                var arguments = constructor.GetParameters().Select(p => this.DoGetInstance(p.ParameterType, null)).ToArray();
                instance = constructor.Invoke(arguments);
                this.instances[serviceType] = instance;
                return instance;
            }
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            // This yields only the single default instance and throws for an unregistered type,
            // whereas MVVM Light returns the instances of every key registered for the type.
            return new[] { this.DoGetInstance(serviceType, null) };
        }
    }
}
