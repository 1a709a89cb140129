/*
 * Applies a user time zone and date format at the API boundary. DateTime values bound from
 * requests are read as user-local time and turned into UTC. DateTime values written by the JSON
 * converter are turned from UTC into user time and then formatted. UserCultureInfo carries the
 * zone and format with fixed defaults, and the binder provider and converter fetch it through a
 * factory delegate whenever they need it.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace RennoVik.SSO.Utils.Localization
{
    public static class DateTimeBinderProviderExtension
    {
        /// <summary>
        /// Registers DateTimeProvider at 1st position.
        /// </summary>
        /// <param name="option"><see cref="MvcOptions"/></param>
        /// <param name="serviceCollection"><see cref="IServiceCollection"/></param>
        /// <returns><see cref="MvcOptions"/></returns>
        public static MvcOptions RegisterDateTimeProvider(this MvcOptions option, IServiceCollection serviceCollection)
        {
            if (null == option)
                throw new ArgumentNullException(nameof(option));

            // MVC uses the first provider that returns a binder, so inserting at index 0 makes
            // this one win for DateTime types.
            option.ModelBinderProviders.Insert(0, new DateTimeBinderProvider(() =>
            {
                // Builds a new service provider from the collection on each call, i.e. once per
                // binder request. GetService returns null if UserCultureInfo is not registered.
                return serviceCollection.BuildServiceProvider().GetService<UserCultureInfo>();
            }));

            return option;
        }
    }
    /// <summary>
    /// Newtonsoft converter that writes DateTime values in the user's zone and format.
    /// </summary>
    public class DateTimeConverter : DateTimeConverterBase
    {
        protected readonly Func<UserCultureInfo> UserCulture;

        public DateTimeConverter(Func<UserCultureInfo> userCulture)
        {
            UserCulture = userCulture;
        }

        public override bool CanConvert(Type objectType)
        {
            // Nullable is unwrapped first, so DateTime and DateTime? both match.
            var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
            return type == typeof(DateTime) || type == typeof(DateTime?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            // Reading is not supported, so deserializing a DateTime through this converter throws.
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            var context = UserCulture();
            // With the default culture, UTC 10:00 is written as 15:00 in day/month/year order; the
            // '/' in the format becomes the current culture's date separator.
            var time = Convert.ToDateTime(value);
            // ConvertTime treats an Unspecified Kind as server local time, so values should be
            // Utc.
            writer.WriteValue(TimeZoneInfo.ConvertTime(time, context.TimeZone).ToString(context.DateTimeFormat));
            writer.Flush();
        }
    }
    public class DateTimeBinder : IModelBinder
    {
        protected readonly UserCultureInfo UserCulture;

        public DateTimeBinder(UserCultureInfo userCulture)
        {
            UserCulture = userCulture;
        }

        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            if (null == bindingContext)
                throw new ArgumentNullException(nameof(bindingContext));

            var modelName = bindingContext.ModelName;

            // Try to fetch the value of the argument by name
            var valueProviderResult = bindingContext.ValueProvider.GetValue(modelName);

            // An empty or missing value binds to null only for DateTime?. For plain DateTime it
            // falls through to parsing, fails, and records a model error.
            if (string.IsNullOrEmpty(valueProviderResult.FirstValue) && bindingContext.ModelType == typeof(DateTime?))
            {
                bindingContext.Result = ModelBindingResult.Success(null);
                return Task.CompletedTask;
            }

            // Parsed with the current culture. AdjustToUniversal turns a value carrying Z or an
            // offset into a Utc value, which GetUtcTime keeps. A value without one stays
            // Unspecified and is read as user time, so 10:00 becomes 05:00 UTC while 10:00Z stays
            // 10:00.
            if (DateTime.TryParse(valueProviderResult.FirstValue, CultureInfo.CurrentCulture, DateTimeStyles.AdjustToUniversal, out DateTime dateTime))
                bindingContext.Result = ModelBindingResult.Success(UserCulture.GetUtcTime(dateTime));
            else
                bindingContext.ModelState.TryAddModelError(modelName,
                    bindingContext.ModelMetadata.ModelBindingMessageProvider.AttemptedValueIsInvalidAccessor(
                        valueProviderResult.ToString(),
                        nameof(DateTime)
                        )
                    );

            return Task.CompletedTask;
        }
    }
    public class DateTimeBinderProvider : IModelBinderProvider
    {
        protected readonly Func<UserCultureInfo> UserCulture;
        public DateTimeBinderProvider(Func<UserCultureInfo> userCulture)
        {
            UserCulture = userCulture;
        }

        public IModelBinder? GetBinder(ModelBinderProviderContext context)
        {
            if (null == context)
                throw new ArgumentNullException(nameof(context));

            // UnderlyingOrModelType strips Nullable, so DateTime and DateTime? both match. Every
            // other type gets null, and later providers handle it.
            if (context.Metadata.UnderlyingOrModelType == typeof(DateTime)
                || context.Metadata.UnderlyingOrModelType == typeof(DateTime?))
            {
                // A new binder per request for a binder, holding the UserCultureInfo the factory
                // returns at that moment.
                return new DateTimeBinder(UserCulture());
            }

            return null;
        }
    }
    public class UserCultureInfo
    {
        public UserCultureInfo()
        {
            // The IANA zone name is resolved through TimeZoneConverter, which also maps it on
            // Windows. The format is day/month/year with a 24-hour clock.
            TimeZone = TimeZoneConverter.TZConvert.GetTimeZoneInfo("Asia/Yekaterinburg");
            DateTimeFormat = "d/M/yyyy HH:mm:ss";
        }

        public string DateTimeFormat { get; set; }

        public TimeZoneInfo TimeZone { get; set; }

        public DateTime GetUserLocalTime()
        {
            return TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZone);
        }

        /// <summary>
        /// Reads the value as the user's time, unless it is UTC already.
        /// </summary>
        public DateTime GetUtcTime(DateTime datetime)
        {
            // SpecifyKind turns a Local value into Unspecified, because ConvertTimeToUtc throws
            // for a Local value whose source zone is not the machine's.
            return datetime.Kind == DateTimeKind.Utc ? datetime : TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(datetime, DateTimeKind.Unspecified), TimeZone);
        }
    }

}
