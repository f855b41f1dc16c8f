/*
 * Holds the type, display name and file extension of a bank file format. The values are set once
 * through the constructor and are read-only to other classes after that.
 */
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats
{
    [Serializable]
    internal class BankFileFormatOptions : IBankFileFormatOptions
    {
        public BankFileFormats Type { get; private set; }
        public string Name { get; private set; }
        public string FileExtension { get; private set; }

        public BankFileFormatOptions(BankFileFormats type, string name, string fileExtension)
        {
            Type = type;
            Name = name;
            FileExtension = fileExtension;
        }
    }
}
