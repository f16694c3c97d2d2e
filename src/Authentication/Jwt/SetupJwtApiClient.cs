/*
 * Registers the session store as a singleton and the client as transient, so every resolved client
 * shares one login session.
 */
using Microsoft.Extensions.DependencyInjection;

namespace GallaTor.Net.Http.Authentication.Jwt
{
    public static class SetupJwtApiClient
    {
        public static IServiceCollection RegisterJwtApiClient(this IServiceCollection services)
        {
            services.AddSingleton<JwtSessionStore>();
            services.AddTransient<JwtApiClient>();

            return services;
        }
    }
}
