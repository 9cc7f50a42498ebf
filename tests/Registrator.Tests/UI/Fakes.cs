using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace Registrator.Tests.UI
{
    /// <summary>
    /// A service the view model under test takes but the rule does not rest on: records the calls,
    /// answers through Answer, otherwise with the return type's default.
    /// </summary>
    public class Fake : DispatchProxy
    {
        public readonly List<(string Name, object[] Args)> Calls = new List<(string, object[])>();
        public Func<string, object[], object> Answer;

        public static T Of<T>(Func<string, object[], object> answer = null) where T : class
        {
            var proxy = DispatchProxy.Create<T, Fake>();
            ((Fake)(object)proxy).Answer = answer;
            return proxy;
        }

        public static Fake Of(object proxy) => (Fake)proxy;

        public IEnumerable<object[]> ArgsOf(string name)
        {
            lock (Calls)
                return Calls.Where(c => c.Name == name).Select(c => c.Args).ToList();
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            lock (Calls)
                Calls.Add((method.Name, args));
            var answer = Answer?.Invoke(method.Name, args);
            if (answer != null)
                return answer;
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void)
                ? Activator.CreateInstance(method.ReturnType)
                : null;
        }
    }

    /// <summary>
    /// The platform presenter of the tests: keeps every view model it is asked to show.
    /// </summary>
    public class RecordingPresenter : IMvxViewPresenter
    {
        public readonly List<IMvxViewModel> Shown = new List<IMvxViewModel>();

        public Task<bool> Show(MvxViewModelRequest request)
        {
            Shown.Add(request.ViewModelInstance);
            return Task.FromResult(true);
        }

        public Task<bool> Close(IMvxViewModel viewModel) => Task.FromResult(true);
    }
}
