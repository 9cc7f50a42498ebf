// Stands in for MvvmCross.Binding.BindingContext (MvvmCross's binding layer, not served here): a view's
// binding context (its DataContext is the view model) and the fluent bindings a view makes in code
// (CreateBindingSet().Bind(view).For(v => v.X).To(vm => vm.Y).OneWay(); Apply()). Apply sets the view's
// member from the view model's and sets it again whenever the view model raises PropertyChanged for it or
// the DataContext changes; ClearAllBindings (when the view is torn down) stops that.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }

        void RegisterBinding(object target, IDisposable binding);

        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<IDisposable> _bindings = new List<IDisposable>();
        private object _dataContext;

        public MvxBindingContext()
        {
        }

        public MvxBindingContext(object dataContext)
        {
            _dataContext = dataContext;
        }

        public event EventHandler DataContextChanged;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                if (ReferenceEquals(_dataContext, value))
                {
                    return;
                }

                _dataContext = value;
                DataContextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RegisterBinding(object target, IDisposable binding)
        {
            lock (_bindings)
            {
                _bindings.Add(binding);
            }
        }

        public void ClearAllBindings()
        {
            IDisposable[] bindings;
            lock (_bindings)
            {
                bindings = _bindings.ToArray();
                _bindings.Clear();
            }

            foreach (var binding in bindings)
            {
                binding.Dispose();
            }
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget target)
            where TTarget : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TTarget, TSource>(target);
        }
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class, IMvxBindingContextOwner
    {
        private readonly TOwningTarget _bindingContextOwner;
        private readonly List<IMvxFluentBindingDescription> _descriptions = new List<IMvxFluentBindingDescription>();

        public MvxFluentBindingDescriptionSet(TOwningTarget bindingContextOwner)
        {
            _bindingContextOwner = bindingContextOwner;
        }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget) where TChildTarget : class
        {
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>(childTarget);
            _descriptions.Add(description);
            return description;
        }

        /// <summary>
        /// Each binding here only copies from the view model to the view, whatever mode was asked
        /// for. In MvvmCross the default mode is two-way for some targets, such as an EditText's
        /// Text.
        /// </summary>
        public void Apply()
        {
            var context = _bindingContextOwner.BindingContext;
            foreach (var description in _descriptions)
            {
                var binding = new MvxFluentBinding(context, description.Target, description.TargetPath, description.SourcePath);
                context.RegisterBinding(description.Target, binding);
                binding.Start();
            }

            _descriptions.Clear();
        }
    }

    internal interface IMvxFluentBindingDescription
    {
        object Target { get; }

        LambdaExpression TargetPath { get; }

        LambdaExpression SourcePath { get; }
    }

    public class MvxFluentBindingDescription<TTarget, TSource> : IMvxFluentBindingDescription where TTarget : class
    {
        private LambdaExpression _targetPath;
        private LambdaExpression _sourcePath;

        public MvxFluentBindingDescription(TTarget target)
        {
            Target = target;
        }

        public object Target { get; }

        LambdaExpression IMvxFluentBindingDescription.TargetPath => _targetPath;

        LambdaExpression IMvxFluentBindingDescription.SourcePath => _sourcePath;

        public MvxFluentBindingDescription<TTarget, TSource> For<TTargetProperty>(Expression<Func<TTarget, TTargetProperty>> targetPropertyPath)
        {
            _targetPath = targetPropertyPath;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To<TSourceProperty>(Expression<Func<TSource, TSourceProperty>> sourcePropertyPath)
        {
            _sourcePath = sourcePropertyPath;
            return this;
        }

        /// <summary>The view model's value flows to the view (the only flow this stand-in makes).</summary>
        public MvxFluentBindingDescription<TTarget, TSource> OneWay()
        {
            return this;
        }
    }

    /// <summary>One-way binding of a view member to a view-model member path.</summary>
    internal sealed class MvxFluentBinding : IDisposable
    {
        private readonly IMvxBindingContext _context;
        private readonly object _target;
        private readonly LambdaExpression _targetPath;
        private readonly Delegate _sourceGetter;
        private readonly string _sourceRootMember;
        private INotifyPropertyChanged _observed;
        private bool _disposed;

        public MvxFluentBinding(IMvxBindingContext context, object target, LambdaExpression targetPath, LambdaExpression sourcePath)
        {
            _context = context;
            _target = target;
            _targetPath = targetPath ?? throw new InvalidOperationException("Binding without For(...)");
            if (sourcePath == null)
            {
                throw new InvalidOperationException("Binding without To(...)");
            }

            _sourceGetter = sourcePath.Compile();
            _sourceRootMember = RootMemberName(sourcePath);
        }

        public void Start()
        {
            if (_context is MvxBindingContext observable)
            {
                observable.DataContextChanged += OnDataContextChanged;
            }

            Observe(_context.DataContext);
            Update();
        }

        public void Dispose()
        {
            _disposed = true;
            if (_context is MvxBindingContext observable)
            {
                observable.DataContextChanged -= OnDataContextChanged;
            }

            Observe(null);
        }

        private void OnDataContextChanged(object sender, EventArgs e)
        {
            Observe(_context.DataContext);
            Update();
        }

        private void Observe(object source)
        {
            if (_observed != null)
            {
                _observed.PropertyChanged -= OnSourcePropertyChanged;
            }

            _observed = source as INotifyPropertyChanged;
            if (_observed != null)
            {
                _observed.PropertyChanged += OnSourcePropertyChanged;
            }
        }

        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the first member of the source path is watched, so with To(vm => vm.A.B) a
            // change of B reaches the view only when A or all properties are raised. MvvmCross
            // listens at each step of the path.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _sourceRootMember)
            {
                Update();
            }
        }

        private void Update()
        {
            var source = _context.DataContext;
            if (_disposed || source == null)
            {
                return;
            }

            object value;
            try
            {
                value = _sourceGetter.DynamicInvoke(source);
            }
            catch (TargetInvocationException e) when (e.InnerException is NullReferenceException)
            {
                // A null on the way along the source path: nothing to set yet.
                return;
            }

            SetTarget(value);
        }

        private void SetTarget(object value)
        {
            var body = StripConvert(_targetPath.Body);
            if (!(body is MemberExpression member))
            {
                throw new InvalidOperationException($"Binding target must be a member: {_targetPath}");
            }

            var owner = member.Expression == null || member.Expression == _targetPath.Parameters[0]
                ? _target
                : Expression.Lambda(member.Expression, _targetPath.Parameters).Compile().DynamicInvoke(_target);
            if (owner == null)
            {
                return;
            }

            try
            {
                switch (member.Member)
                {
                    case PropertyInfo property:
                        property.SetValue(owner, value);
                        break;
                    case FieldInfo field:
                        field.SetValue(owner, value);
                        break;
                }
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static string RootMemberName(LambdaExpression path)
        {
            var expression = StripConvert(path.Body);
            string name = null;
            while (expression is MemberExpression member)
            {
                name = member.Member.Name;
                expression = StripConvert(member.Expression);
            }

            return name;
        }

        private static Expression StripConvert(Expression expression)
        {
            while (expression is UnaryExpression unary &&
                   (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            {
                expression = unary.Operand;
            }

            return expression;
        }
    }
}
