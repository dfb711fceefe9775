/*
 * A DescriptionAttribute whose Description is looked up in a resource manager each time it is
 * read, using the language service's current culture, and falls back to the key. The first
 * constructor call that finds a ResourceManager stores it in a static field. All instances then
 * share it.
 */
using ValleVia.Services;
using log4net;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace ValleVia.Helpers
{
    /// <summary>
    /// 语言字段提示词处理.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class GPALangDescriptionAttributeHelper : DescriptionAttribute
    {
        private readonly string _resourceKey;
        /// <summary>
        /// Shared by all instances. While it stays null, each new attribute scans the assembly's
        /// types again.
        /// </summary>
        private static ResourceManager? _resourceManager;
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPALangDescriptionAttributeHelper)));

        /// <summary>
        /// The base receives the key, so the inherited DescriptionValue holds the raw key.
        /// </summary>
        public GPALangDescriptionAttributeHelper(string resourceKey) : base(resourceKey)
        {
            _resourceKey = resourceKey;

            if (_resourceManager == null)
            {
                var assembly = Assembly.GetExecutingAssembly();
                // 找第一个公共静态ResourceManager属性的类
                var resourceClassType = assembly.GetTypes().FirstOrDefault(t =>
                    t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                     .Any(p => p.Name == "ResourceManager" && p.PropertyType == typeof(ResourceManager))
                );

                if (resourceClassType != null)
                {
                    var prop = resourceClassType.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    // GetValue(null) works here because the property is static. A
                    // non-ResourceManager result leaves the field null.
                    _resourceManager = prop?.GetValue(null) as ResourceManager;
                }
            }
        }

        public override string Description
        {
            get
            {
                // 多语言使用时
                if (_resourceManager != null)
                {
                    // Because this runs on every read, a culture change in GPALanguageService
                    // shows up the next time Description is read.
                    var value = _resourceManager.GetString(_resourceKey, GPALanguageService.Instance.CurrentCulture);
                    // A missing or empty resource string falls through to the key. For example,
                    // key "Title" with no entry for the culture returns "Title".
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
                // 否则使用 key
                return _resourceKey;
            }
        }
    }
}
