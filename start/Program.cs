// The program's start: what the engine's player does, and no more.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
