/*
 * Fetches live exchange rates for the company's base currency and turns the returned string values
 * into decimals. The constructor reads the base currency code from company settings once. GetRates
 * checks the URL and key, checks eligibility, fills the URL template, reads the JSON into
 * LiveCurrencyRatesContract, and then builds Rates through SanitiseRates. Missing settings, an
 * ineligible file or an empty response all return null. An exception is logged and gives whatever
 * liveRates held at that moment: null if the fetch failed, or the fetched contract with Rates
 * unset if parsing failed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.RestClient;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using Newtonsoft.Json;

namespace VALNEVIK.Huxley.ApplicationServices.Multicurrency
{
    public class LiveCurrencyRatesHelper
    {
        private readonly ICompanyFile _companyFile;
        private readonly IHttpRestClient _httpRestClient;
        private readonly string _baseCurrency;

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public LiveCurrencyRatesHelper(ICompanyFile companyFile, IHttpRestClient httpRestClient)
        {
            // A null argument throws a plain Exception rather than an ArgumentNullException.
            _companyFile = companyFile ?? throw new Exception("Companyfile cannot be null");
            _httpRestClient = httpRestClient ?? throw new Exception("HttpRestClient cannot be null");

            // The base currency is read here only, so a change to the currency settings is not
            // seen by an existing helper.
            var settings = _companyFile.Application.CreateService<ICompanySettingsService>(_companyFile)
                .GetSettings();

            _baseCurrency = settings.CurrencyFormatCode;
        }

        /// <summary>
        /// Calls the LiveCurrencyRates API endpoint and returns the contract 
        /// </summary>
        /// <returns>Returns a LiveCurrencyRatesContract Object</returns>
        public LiveCurrencyRatesContract GetRates(string liveCurrencyRatesApiUrl, string liveCurrencyRatesApiKey)
        {
            LiveCurrencyRatesContract liveRates = null;

            try
            {
                if (string.IsNullOrEmpty(liveCurrencyRatesApiUrl))
                {
                    Logger?.Error("liveCurrencyRatesApiUrl is not set");
                    return null;
                }

                if (string.IsNullOrEmpty(liveCurrencyRatesApiKey) )
                {
                    Logger?.Error("liveCurrencyRatesApiKey is not set");
                    return null;
                }

                // An ineligible file returns null without writing a log entry, unlike the
                // missing-setting cases above.
                if (!IsEligibleForLiveCurrencyRates(_companyFile))
                {
                    return null;
                }

                // The template must put the API key at {0} and the base currency code at {1}.
                var uri = string.Format(liveCurrencyRatesApiUrl, liveCurrencyRatesApiKey, _baseCurrency);

                liveRates = _httpRestClient.GetJson<LiveCurrencyRatesContract>(uri, null);
                if (liveRates == null)
                {
                    Logger?.Error("Could not contact external source to retrive live currecncy rates");
                    return null;
                }

                // Rates is filled only here; a null RatesAsString makes SanitiseRates throw, and
                // the catch below then returns the contract with Rates unset.
                liveRates.Rates = SanitiseRates(liveRates.RatesAsString);
            }
            catch (Exception ex)
            {
                Logger?.Error("An error occurred when trying to retrieve live currency rates", ex);
            }

            return liveRates;
        }

        /// <summary>
        /// True only for an online file whose preferences are a CompanyPreferences with both
        /// multi-currency and live rates turned on; a null file or any other preferences type gives
        /// false.
        /// </summary>
        public static bool IsEligibleForLiveCurrencyRates(ICompanyFile companyFile)
        {
            if (companyFile == null || !companyFile.IsOnlineFile)
            {
                return false;   
            }
            
            if (!(companyFile.Application.CreateService<ICompanyPreferencesService>(companyFile).GetPreferences() is CompanyPreferences preferences))
            {
                return false;
            }

            return preferences.UseMultiCurrency && preferences.UseLiveCurrencyRates;
        }

        /// <summary>
        /// Keeps every key and replaces each invalid value with 1, logging a warning. For example,
        /// {"EUR":"0.91234567891","XYZ":"abc"} gives EUR 0.91234568 and XYZ 1. The keys are copied
        /// to a list before the loop, and a null dictionary throws.
        /// </summary>
        public static IDictionary<string, decimal> SanitiseRates(IDictionary<string, string> rates)
        {
            var sanitisedData = new Dictionary<string, decimal>();

            foreach (var key in rates.Keys.ToList())
            {
                var success = SanitiseRateFromStringToDecimal(rates[key], out var number);

                if (!success)
                {
                    Logger?.Warning("An invalid number was found in the live rates api reponse " + key + ": " + rates[key]);
                }

                sanitisedData.Add(key, (success) ? number : 1M);
            }

            return sanitisedData;
        }

        /// <summary>
        /// Parses a number string to decimal data type and rounds it to 8 decimal places. 
        /// </summary>
        /// <param name="num">The number string to sanitise to decimal</param>
        /// <param name="sanitisedNumber">The sanitised decimal number</param>
        /// <returns></returns>
        private static bool SanitiseRateFromStringToDecimal(string num, out decimal sanitisedNumber)
        {
            // NumberStyles.Number with the invariant culture accepts "1,234.5" as 1234.5, but it
            // rejects exponent forms such as "1e-5".
            if (!decimal.TryParse(num, NumberStyles.Number, CultureInfo.InvariantCulture, out sanitisedNumber))
            {
                // if we couldnt parse it at all we will just retrun a false               
                return false;
            }

            sanitisedNumber = RoundingUtility.Round(sanitisedNumber, 8);

            // This check runs after rounding, so a tiny positive rate such as 0.000000001 rounds
            // to 0 and is rejected here.
            if (sanitisedNumber <= 0)
            {
                // if we get back a 0 or less value we will just return false as dividing by 0 will lead to
                // a 'divide by zero' exception. 
                return false;
            }

            // The capped value still counts as success, so no warning is logged for it.
            if (sanitisedNumber > 999999.99999999M)
            {
                // rates above the largest supported rate are capped at that rate

                sanitisedNumber = 999999.99999999M;
            }

            return true;
        }
    }

    /// <summary>
    /// Newtonsoft fills the internal RatesAsString because it carries JsonProperty. Rates is set
    /// afterwards by GetRates from the parsed strings.
    /// </summary>
    public class LiveCurrencyRatesContract
    {
        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("base")]
        public string Base { get; set; }

        [JsonProperty("rates")]
        internal IDictionary<string, string> RatesAsString { get; set; }

        public IDictionary<string, decimal> Rates { get; set; }
    }
}
