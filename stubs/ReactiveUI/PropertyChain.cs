// Stand-in for ReactiveUI's API as the program calls it: expression-to-name helpers (ReactiveUI.Reflection)
// and the property-chain machinery behind WhenAny, bindings and ToProperty. It reads and watches
// members through reflection; WPF dependency properties are handed to WpfBridge, which is only
// reached when the object really is a DependencyObject.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace ReactiveUI
{
    public static class Reflection
    {
        public static string SimpleExpressionToPropertyName<TObj, TRet>(Expression<Func<TObj, TRet>> property)
        {
            return string.Join(".", PropertyChain.GetMembers(property).Select(x => x.Name));
        }
    }

    internal static class PropertyChain
    {
        // Marks "the chain could not be followed to its end" (an object on the way was null).
        public static readonly object Missing = new object();

        static readonly ConcurrentDictionary<Type, bool> dependencyObjectTypes = new ConcurrentDictionary<Type, bool>();

        public static MemberInfo[] GetMembers(LambdaExpression expression)
        {
            var members = new List<MemberInfo>();
            var node = Unwrap(expression.Body);
            while (node is MemberExpression)
            {
                var member = (MemberExpression)node;
                members.Add(member.Member);
                node = member.Expression == null ? null : Unwrap(member.Expression);
            }

            if (!(node is ParameterExpression))
                throw new NotSupportedException("Only property and field chains such as x => x.A.B are supported: " + expression);

            members.Reverse();
            return members.ToArray();
        }

        static Expression Unwrap(Expression node)
        {
            while (node.NodeType == ExpressionType.Convert || node.NodeType == ExpressionType.ConvertChecked || node.NodeType == ExpressionType.TypeAs)
                node = ((UnaryExpression)node).Operand;
            return node;
        }

        public static Type MemberType(MemberInfo member)
        {
            var property = member as PropertyInfo;
            return property != null ? property.PropertyType : ((FieldInfo)member).FieldType;
        }

        public static object GetValue(object target, MemberInfo member)
        {
            try
            {
                var property = member as PropertyInfo;
                return property != null ? property.GetValue(target, null) : ((FieldInfo)member).GetValue(target);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        public static void SetValue(object target, MemberInfo member, object value)
        {
            try
            {
                var property = member as PropertyInfo;
                if (property != null)
                    property.SetValue(target, value, null);
                else
                    ((FieldInfo)member).SetValue(target, value);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        // Follows members[0..count) from root; false if an object on the way is null.
        public static bool TryGetValue(object root, MemberInfo[] members, int count, out object value)
        {
            value = root;
            for (int i = 0; i < count; i++)
            {
                if (value == null)
                    return false;
                value = GetValue(value, members[i]);
            }
            return true;
        }

        public static bool IsDependencyObject(object value)
        {
            return value != null && dependencyObjectTypes.GetOrAdd(value.GetType(), t =>
            {
                for (var type = t; type != null; type = type.BaseType)
                {
                    if (type.FullName == "System.Windows.DependencyObject")
                        return true;
                }
                return false;
            });
        }

        // Current value of one member now and after every change the object reports.
        public static IObservable<object> ObserveMember(object target, MemberInfo member)
        {
            if (member is PropertyInfo)
            {
                if (IsDependencyObject(target))
                {
                    var fromDependencyProperty = WpfBridge.ObserveDependencyProperty(target, member);
                    if (fromDependencyProperty != null)
                        return fromDependencyProperty;
                }

                var notifying = target as INotifyPropertyChanged;
                if (notifying != null)
                {
                    return Observable.Create<object>(observer =>
                    {
                        PropertyChangedEventHandler handler = (sender, e) =>
                        {
                            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == member.Name)
                                observer.OnNext(GetValue(target, member));
                        };
                        notifying.PropertyChanged += handler;
                        observer.OnNext(GetValue(target, member));
                        return Disposable.Create(() => notifying.PropertyChanged -= handler);
                    });
                }
            }

            return Observable.Defer(() => Observable.Return(GetValue(target, member)));
        }

        // The value at the end of the chain, re-read whenever any link changes. Emits Missing while
        // an intermediate object is null.
        public static IObservable<object> Observe(object root, MemberInfo[] members)
        {
            IObservable<object> current = Observable.Return(root);
            foreach (var member in members)
            {
                var m = member;
                current = current
                    .Select(parent => parent == null || parent == Missing ? Observable.Return(Missing) : ObserveMember(parent, m))
                    .Switch();
            }
            return current;
        }

        public static IObservable<object> Observe(object root, LambdaExpression expression)
        {
            return Observe(root, GetMembers(expression));
        }
    }
}
