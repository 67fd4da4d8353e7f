using Foundation;

namespace valtevik
{
}
