/*
 * Declares UserShip, a class with no fields or behaviour beyond an empty constructor.
 */
namespace GunsLoaded.UserInterface
{
    class UserShip
    {
        public UserShip()
        {
        }
    }
}
