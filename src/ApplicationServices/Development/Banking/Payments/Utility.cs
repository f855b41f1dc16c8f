/*
 * Helpers for bank account strings made of bank, branch, account and suffix, with or without
 * dashes between the parts, plus mappings from PaymentTransactionType to numeric transaction codes
 * for two file layouts. SplitNZBankAccount does the parsing, and the other account helpers build
 * on it.
 */
using VALNEVIK.Huxley.API.Services.Banking;
using System;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments
{
    internal class Utility
    {
        public static void SplitNZBankAccount(string bankAccountNumber, out string bank, out string branch, out string account, out string suffix)
        {
            bank = null;
            branch = null;
            account = null;
            suffix = null;
            // Null or empty input leaves all four parts null.
            if (string.IsNullOrEmpty(bankAccountNumber))
            {
                return;
            }
            if (!bankAccountNumber.Contains('-'))
            {
                // Undashed input is cut by position: "0112340123456001" gives "01", "1234",
                // "0123456" and "001". A 15-character string takes a two-digit suffix; any other
                // length takes three digits from index 13.
                bank = bankAccountNumber.Substring(0, 2);
                branch = bankAccountNumber.Substring(2, 4);
                account = bankAccountNumber.Substring(6, 7);
                suffix = bankAccountNumber.Length == 15 ? bankAccountNumber.Substring(13, 2) : bankAccountNumber.Substring(13, 3);
            }
            else
            {
                string[] split = bankAccountNumber.Split('-');

                // Missing parts become empty strings and parts after the fourth are ignored, so
                // "01-1234-0123456" yields an empty suffix.
                Func<int, string> getValueOrDefault = index => index < split.Length && split[index] != null ? split[index] : string.Empty;

                bank = getValueOrDefault(0);
                branch = getValueOrDefault(1);
                account = getValueOrDefault(2);
                suffix = getValueOrDefault(3);
            }
        }

        public static decimal GetBranchAndAccount(string formattedBankAccount)
        {
            if (!formattedBankAccount.Contains('-'))
            {
                // Characters 2 to 12 hold the branch and account, and decimal.Parse drops leading
                // zeros, so "0102340123456001" gives 2340123456.
                return decimal.Parse(formattedBankAccount.Substring(2, 11));
            }
            string bank, branch, account, suffix;
            SplitNZBankAccount(formattedBankAccount, out bank, out branch, out account, out suffix);
            return decimal.Parse(branch + account);
        }

        public static string RemoveSeparatorNZBankAccount(string separatedBankAccount)
        {
            string bank, branch, account, suffix;
            SplitNZBankAccount(separatedBankAccount, out bank, out branch, out account, out suffix);
            // No padding is added, so a suffix of "1" stays one digit.
            return bank + branch + account + suffix;
        }

        public static string RemoveSeparatorPadSuffixNZBankAccount(string formattedBankAccount)
        {
            if (!formattedBankAccount.Contains('-'))
            {
                return formattedBankAccount;
            }
            string bank, branch, account, suffix;
            SplitNZBankAccount(formattedBankAccount, out bank, out branch, out account, out suffix);
            // The suffix is padded to three digits, so "01-1234-0123456-01" becomes
            // "0112340123456001". Undashed input is returned unchanged.
            return bank + branch + account + suffix.PadLeft(3, '0');
        }

        public static int GetNZTransactionType(PaymentTransactionType type)
        {
            switch (type)
            {
                case PaymentTransactionType.PayLiability:
                    // The literal 00 is simply 0.
                    return 00;
                case PaymentTransactionType.PayEmployees:
                    return 52;
                default:
                    return 50;
            }
        }

        public static int GetABATranscationType(PaymentTransactionType type)
        {
            switch (type)
            {
                case PaymentTransactionType.PayLiability:
                    return 50;
                case PaymentTransactionType.PayEmployees:
                    return 53;
                default:
                    return 13;
            }
        }
    }
}
