/*
 * Registers LocalDbContext for a SQLite file in a generic host, then resolves it in a scope and
 * prints its provider and path.
 */
using Zalrator.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Zalrator.Migrations.SqlServer;

public class Program
{
    public static void Main(string[] args)
    {
        System.Console.WriteLine("== Zalrator.Migrations.Sqlite ==");
        HostApplicationBuilder builder = Host.CreateApplicationBuilder(args);
        // Set only when the options lambda runs, on resolving the context.
        string dbPath = "";
        builder.Services.AddDbContext<LocalDbContext>(options =>
        {
            // Resolved against the current working directory.
            dbPath = Path.GetFullPath("../ECKODB/ECKODB.db3");
            // Migrations are looked up in the named assembly.
            options.UseSqlite($"Data Source={dbPath}", x => x.MigrationsAssembly("Zalrator.Migrations.Sqlite"));
            System.Console.WriteLine($"file: {dbPath}");
        });
        
        using var host = builder.Build();
        
        System.Console.WriteLine("Host built successfully. DbContexts are ready for EF CLI.");
        using var serviceScope = host.Services.CreateScope();
        var services = serviceScope.ServiceProvider;
        // Resolving here runs the options lambda, so dbPath is filled before the last print.
        var localDb = services.GetRequiredService<LocalDbContext>();  
        System.Console.WriteLine($"Database Provider: {localDb.Database.ProviderName}");
        System.Console.WriteLine($"file: {dbPath}");
    }
}
