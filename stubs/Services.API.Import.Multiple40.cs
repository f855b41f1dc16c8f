// Stand-in for the service layer's import of version 40 files (VALNEVIK.Huxley.Services.API.Import.Multiple40): named by the code, not called.
namespace VALNEVIK.Huxley.Services.API.Import.Multiple40
{
    public class Multiple40Migrator
    {
    }
}
