// Stand-in for WPFLocalizeExtension (not served by any registry): {lex:Loc Key} gives the
// target property the key's text and sets it again whenever LocalizeDictionary's culture
// changes. A missing key shows as "Key?".
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using WPFLocalizeExtension.Engine;

namespace WPFLocalizeExtension.Extensions
{
    [MarkupExtensionReturnType(typeof(object))]
    public class LocExtension : MarkupExtension
    {
        private static readonly List<(WeakReference Target, DependencyProperty Property, LocExtension Extension)> targets =
            new List<(WeakReference, DependencyProperty, LocExtension)>();

        static LocExtension()
        {
            LocalizeDictionary.Instance.CultureChanged += (sender, e) =>
            {
                lock (targets)
                {
                    targets.RemoveAll(t => !t.Target.IsAlive);
                    foreach (var (target, property, extension) in targets)
                    {
                        var element = (DependencyObject)target.Target;
                        if (element == null) continue;
                        if (element.CheckAccess()) element.SetValue(property, extension.Value);
                        else element.Dispatcher.BeginInvoke(new Action(() => element.SetValue(property, extension.Value)));
                    }
                }
            };
        }

        public LocExtension()
        {
        }

        public LocExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        private object Value => LocalizeDictionary.Instance.GetLocalizedObject(Key) ?? Key + "?";

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var service = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (service?.TargetObject is DependencyObject target && service.TargetProperty is DependencyProperty property)
            {
                lock (targets) targets.Add((new WeakReference(target), property, this));
            }
            else if (service != null && service.TargetObject != null && !(service.TargetObject is DependencyObject))
            {
                // Inside a template the target is a shared placeholder: WPF asks again per instance.
                if (service.TargetObject.GetType().FullName == "System.Windows.SharedDp") return this;
            }
            return Value;
        }

        /// <summary>The text of a key ("Assembly:Dictionary:Key") in the current culture, or default when none.</summary>
        public static T GetLocalizedValue<T>(string key)
        {
            object value = LocalizeDictionary.Instance.GetLocalizedObject(key);
            return value is T typed ? typed : default;
        }
    }
}
