/*
 * Builds the cash collection receipt: the template shipped with the module and its parameters,
 * filled from the cassette's bills and the collector named in the context parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Interfaces.DB;

namespace PaymentModules.Encashment.Factory
{
    public interface IEncashmentCheckFactory
    {
        EncashmentCheck Create(StringDictionary contextParams);
    }

    public class EncashmentCheck
    {
        public string Template { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
    }

    /// <summary>
    /// Keeps the context parameters as key=value pairs joined by commas, such as "cassette_id=x,
    /// user_login=y".
    /// </summary>
    public class InvalidContextParamsException : Exception
    {
        public InvalidContextParamsException(string message, StringDictionary contextParams) : base(message)
        {
            ContextParams = string.Join(", ", contextParams.Keys.Cast<string>().Select(key => $"{key}={contextParams[key]}"));
        }

        public string ContextParams { get; }
    }

    internal class EncashmentCheckFactory : IEncashmentCheckFactory
    {
        private readonly IDBPaymentContext _paymentContext;

        public EncashmentCheckFactory(IDBPaymentContext paymentContext)
        {
            _paymentContext = paymentContext;
        }

        public EncashmentCheck Create(StringDictionary contextParams)
        {
            // A missing key reads as null, so TryParse fails. An absent or non-long cassette_id
            // throws, as does an absent user_name or user_login, while empty names pass.
            if (!long.TryParse(contextParams["cassette_id"], out var cassetteId)
                || contextParams["user_name"] == null || contextParams["user_login"] == null)
                throw new InvalidContextParamsException("Неверные параметры чека инкассации", contextParams);

            // The bills are read once and feed both the rows and the two totals.
            var bills = _paymentContext.GetCassetteBillsInfo(cassetteId);
            // The template comes from the module's embedded resource. When it is missing, the
            // stream is null and the StreamReader constructor throws; the reader is disposed when
            // the method returns.
            using var template = new StreamReader(typeof(EncashmentCheckFactory).Assembly.GetManifestResourceStream("EncashmentCheck.txt"));
            // For bills 100 x 3 and 50 x 2, the rows read "100 x 3 = 300" and "50 x 2 = 100",
            // total_count is 5 and total_sum is 400. The removal time is formatted as dd.MM.yyyy
            // HH:mm.
            return new EncashmentCheck
            {
                Template = template.ReadToEnd(),
                Parameters = new Dictionary<string, string>
                {
                    ["cassette_id"] = cassetteId.ToString(),
                    ["time_removed"] = $"{_paymentContext.GetCassetteRemovedTime(cassetteId):dd.MM.yyyy HH:mm}",
                    ["bills"] = string.Join(Environment.NewLine, bills.Select(b => $"{b.Nominal} x {b.Count} = {b.Nominal * b.Count}")),
                    ["total_count"] = bills.Sum(b => b.Count).ToString(),
                    ["total_sum"] = bills.Sum(b => b.Nominal * b.Count).ToString(),
                    ["user_name"] = contextParams["user_name"],
                    ["user_login"] = contextParams["user_login"]
                }
            };
        }
    }
}
