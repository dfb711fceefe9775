/*
 * Finds the first JSON object, at any depth, whose search field matches a given value, and returns
 * another field of that same object converted to T. GetValue parses the text through ParseJson,
 * which retries once after stripping escaped line breaks. It then walks every token with
 * EnumerateTokens. Blank arguments, no matching object, a missing or null target field, or any
 * exception all yield default(T).
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValleVia.Helpers
{
    /// <summary>
    /// Json文件帮助类.
    /// </summary>
    public class GPAJsonHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAJsonHelper)));

        /// <summary>
        /// 根据搜索条件从 JSON 中获取指定字段的值.
        /// </summary>
        /// <typeparam name="T">字段类型</typeparam>
        /// <param name="json">输入的 JSON 字符串</param>
        /// <param name="searchField">用于查找的字段名称</param>
        /// <param name="searchValue">用于匹配查找字段的值</param>
        /// <param name="targetField">要返回的字段名称</param>
        /// <returns>字段值, 如果未找到则返回默认值</returns>
        public static T GetValue<T>(string json, string searchField, string searchValue, string targetField)
        {
            // 如果无效则返回默认值
            if (string.IsNullOrWhiteSpace(json) || string.IsNullOrWhiteSpace(searchField) || string.IsNullOrWhiteSpace(searchValue) || string.IsNullOrWhiteSpace(targetField))
            {
                // default(T) is null for reference types and zero-like for value types, e.g. 0 for
                // int.
                return default;
            }

            // Parse errors and conversion errors land in the same catch, so callers see default(T)
            // whether the value was absent or the input was bad.
            try
            {
                // The field name is matched exactly through the JObject indexer, while the value
                // comparison ignores case. For example, given {"items":[{"id":"A1","name":"x"}]}
                // with searchField "id", searchValue "a1" and targetField "name", the result is
                // "x". The root object is tested first.
                JToken root = ParseJson(json);

                // 查找包含目标对象的 JObject
                var matchingObject = EnumerateTokens(root)
                    .OfType<JObject>()
                    .FirstOrDefault(x =>
                        string.Equals(x[searchField]?.ToString(), searchValue, StringComparison.OrdinalIgnoreCase));

                // 如果没有找到符合条件的对象, 返回默认值
                if (matchingObject == null)
                {
                    return default;
                }

                // 提取目标字段的值
                JToken targetToken = matchingObject[targetField];
                // JSON null counts as missing, so it returns default(T) instead of being passed to
                // ToObject.
                if (targetToken == null || targetToken.Type == JTokenType.Null)
                {
                    return default;
                }

                // 转换为目标类型并返回
                return targetToken.ToObject<T>();
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// 枚举一个Token及所有子节点
        /// </summary>
        private static IEnumerable<JToken> EnumerateTokens(JToken token)
        {
            // The walk is pre-order: each node comes before its descendants, so an outer object is
            // tested before the objects nested inside it.
            yield return token;
            // Strings, numbers and other values have no children. JProperty is a JContainer, so
            // the walk passes through property nodes to reach their values.
            if (token is not JContainer container)
                yield break;

            foreach (JToken child in container.Children())
            {
                // Each level of depth adds one nested iterator, so deep documents cost more per
                // yielded token.
                foreach (JToken descendant in EnumerateTokens(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// 解析 JSON 文本.
        /// </summary>
        private static JToken ParseJson(string json)
        {
            try
            {
                // Only JsonReaderException triggers the retry. Other exceptions go straight to
                // GetValue's catch.
                return JToken.Parse(json);
            }
            catch (JsonReaderException)
            {
                // 处理转义字符
                var cleanJson = json.Replace("\\r\\n", "")
                                   .Replace("\\n", "")
                                   .Replace("\\r", "");
                // The removed text is the two-character escape sequences, not real newline
                // characters. They are removed everywhere, inside string values too. For example,
                // {\r\n"a":1} written with literal backslashes becomes {"a":1}. If this second
                // parse fails, the exception reaches GetValue's catch.
                return JToken.Parse(cleanJson);
            }
        }
    }
}
