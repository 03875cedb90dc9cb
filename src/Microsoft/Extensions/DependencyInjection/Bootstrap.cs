/*
 * Registers SevenZipSimpleArchiver as a transient ISevenZipArchiver, so each resolution creates a
 * new instance while native library settings stay shared through static fields.
 */
using Archivers.Implementations.SevenZip;
using Archivers.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;

namespace Microsoft.Extensions.DependencyInjection;

public static class Bootstrap
{
    public static IServiceCollection AddArchivers(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddTransient<ISevenZipArchiver, SevenZipSimpleArchiver>();

        return services;
    }
}
