/*
 * Declares a runnable command; Execute performs it and returns an integer.
 */
namespace DotnetStar
{
  internal interface ICommand
  {
    int Execute();
  }
}
