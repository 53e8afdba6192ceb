/*
 * ECR translator; its empty body keeps every base class decoder unchanged.
 */
namespace SOLDERIA.Commands
{
    public class CommandTranslatorECR : CommandTranslatorBase
    {
    }
}
