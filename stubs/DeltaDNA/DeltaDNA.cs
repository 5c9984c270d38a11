// Stand-in for the DeltaDNA 4.x Unity SDK (DeltaDNA; not the real DeltaDNA code): accepts the calls and records nothing.
using System;

namespace DeltaDNA
{
    public class Logger
    {
        public enum Level
        {
            ERROR
        }
    }

    public class GameEvent<T> where T : GameEvent<T>
    {
        public GameEvent(string name)
        {
        }

        public T AddParam(string key, object value)
        {
            return (T)this;
        }
    }

    public class GameEvent : GameEvent<GameEvent>
    {
        public GameEvent(string name) : base(name)
        {
        }
    }

    public class Transaction : GameEvent<Transaction>
    {
        public Transaction(string name, string type, Product productsReceived, Product productsSpent) : base("transaction")
        {
        }
    }

    public class Product<T> where T : Product<T>
    {
        public T AddItem(string name, string type, int amount)
        {
            return (T)this;
        }

        public T SetRealCurrency(string type, int amount)
        {
            return (T)this;
        }

        // The amount in the currency's minor units (cents), as DeltaDNA records real money.
        public static int ConvertCurrency(string code, decimal value)
        {
            // Only JPY and KRW count as having no minor unit here, and every other code gets two
            // decimals; for example, ("USD", 4.99m) gives 499. The SDK looks up each code's digits
            // in ISO 4217.
            int decimals = code == "JPY" || code == "KRW" ? 0 : 2;
            return (int)Math.Round(value * (decimal)Math.Pow(10, decimals));
        }
    }

    public class Product : Product<Product>
    {
    }

    public class DDNA
    {
        public static DDNA Instance { get; } = new DDNA();

        public string ClientVersion { get; set; }

        public bool HasStarted { get; private set; }

        public void SetLoggingLevel(Logger.Level level)
        {
        }

        public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
        {
            HasStarted = true;
        }

        public void StopSDK()
        {
            HasStarted = false;
        }

        public void ClearPersistentData()
        {
        }

        public void RecordEvent<T>(T gameEvent) where T : GameEvent<T>
        {
        }
    }
}
