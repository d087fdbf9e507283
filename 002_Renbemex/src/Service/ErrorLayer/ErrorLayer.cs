// The SNS plugins import this namespace; nothing in it is named.
namespace Renbemex.Service.ErrorLayer
{
}
