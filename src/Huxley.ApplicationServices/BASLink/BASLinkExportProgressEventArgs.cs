namespace VALNEVIK.Huxley.ApplicationServices.BASLink
{
    /// <summary>The steps of a BAS link export, in the order the file's sections are written.</summary>
    public partial class BASLinkExportProgressEventArgs
    {
        public const int Step1 = 1;
        public const int Step2 = 2;
        public const int Step3 = 3;
        public const int Step4 = 4;
        public const int Step5 = 5;
        public const int Step6 = 6;
        public const int Step7 = 7;
        public const int Step8 = 8;
        public const int Step9 = 9;
        public const int Step10 = 10;
        public const int Step11 = 11;
        public const int Step12 = 12;
        public const int Step13 = 13;
    }
}
