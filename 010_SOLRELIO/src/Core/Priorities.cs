/*
 * Five integer priority levels, from Critical at 0 to None at 4.
 */
namespace SOLRELIO.Core
{
    public class Priorities
    {
        public const int Critical = 0;

        public const int High = 1;

        public const int Medium = 2;

        public const int Low = 3;

        public const int None = 4;
    }
}
