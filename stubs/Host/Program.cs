// Stand-in for the phone (placeholder until the host is written).
namespace AppTrainer.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
        }
    }
}
