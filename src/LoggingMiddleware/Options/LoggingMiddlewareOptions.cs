using System.Collections.Generic;
using LoggingMiddleware.Enums;
using Microsoft.AspNetCore.Http;

namespace LoggingMiddleware.Options
{
    public class LoggingMiddlewareOptions
    {
        /// <summary>
        /// Entries keep insertion order. Header, query and URL-scoped lookups use the first match,
        /// while body rules all apply in order.
        /// </summary>
        internal Dictionary<ExcludeParam, List<ValueMaskOption>> ExcludeData { get; private set; } = new Dictionary<ExcludeParam, List<ValueMaskOption>>();
        /// <param name="value">Value to exclude</param>
        /// <param name="excludeAction">Action for exluded value, Replace or Delete</param>
        /// <param name="mask">Value to be used if ExcludeAction is Replace</param>
        public LoggingMiddlewareOptions Exclude(ExcludeParam param, string value, ExcludeAction excludeAction, string mask = null)
        {
            if (!ExcludeData.ContainsKey(param))
            {
                ExcludeData[param] = new List<ValueMaskOption>();
            }
            ExcludeData[param].Add(new ValueMaskOption { Value = value, ExcludeAction = excludeAction, Mask = mask });
            return this;
        }

        /// <param name="url">URL path to exclude</param>
        /// <param name="value">Value to exclude</param>
        /// <param name="excludeAction">Action for exluded value, Replace or Delete</param>
        /// <param name="mask">Value to be used if ExcludeAction is Replace</param>
        public LoggingMiddlewareOptions Exclude(ExcludeParam param, string url, string value, ExcludeAction excludeAction, string mask = null)
        {
            if (!ExcludeData.ContainsKey(param))
            {
                ExcludeData[param] = new List<ValueMaskOption>();
            }
            ExcludeData[param].Add(new ValueMaskOption { Url = url, Value = value, ExcludeAction = excludeAction, Mask = mask });
            return this;
        }
    }
}
