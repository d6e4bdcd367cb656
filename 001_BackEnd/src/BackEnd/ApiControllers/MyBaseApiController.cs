/*
 * Prepares per-request state before every action of derived API controllers. It stores the route's
 * controller and action names for log lines, adds open CORS headers, copies JWT claims into
 * myUser, and sets jwtlife and jwt_str. Derived actions read jwtlife to refuse requests and myUser
 * to attribute changes. A token near expiry is reissued through IJwtHelpers.
 */
using System;
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using Repository;
using Repository.BaseRepository.Interface;
using Backend.Models;
using Backend.Jwt;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;

namespace Backend.ApiControllers
{
    /// <summary>
    /// The self-referencing constraint types the logger by the concrete controller, for example
    /// ILogger&lt;DeviceApiController&gt;.
    /// </summary>
    public class MyBaseApiController<T> : Controller where T : MyBaseApiController<T>
    {
        /// <summary>
        /// Fetched from the request services on first use and then cached; with no HttpContext it
        /// stays null and is looked up again on the next access.
        /// </summary>
        protected ILogger<T> Logger => _logger ?? (_logger = HttpContext?.RequestServices.GetService<ILogger<T>>());
        private IJwtHelpers jwt => HttpContext?.RequestServices.GetService<IJwtHelpers>();
        private ILogger<T> _logger;
        protected JwtGet myUser;
        protected String jwt_str;
        /// <summary>
        /// Starts true, so actions proceed unless the hook finds no exp claim.
        /// </summary>
        protected Boolean jwtlife=true;
        public string controllerName, actionName;

        [Authorize()]
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            controllerName = (string)this.ControllerContext.RouteData.Values["controller"];
            actionName = (string)this.ControllerContext.RouteData.Values["action"];
            var resp = filterContext.HttpContext;
            resp.Response.Headers.Add("Access-Control-Allow-Origin", "*");
            resp.Response.Headers.Add("Access-Control-Allow-Headers", "*");
            resp.Response.Headers.Add("Access-Control-Allow-Credentials", "true");

            EDFunction efun = new EDFunction();

            var identity = this.User.Claims.Select(p => new { p.Type, p.Value }).ToList();

            myUser = new JwtGet
            {
                account = this.User.Claims.Where(a => a.Type == "account").Select(e => e.Value).FirstOrDefault(),
                email = this.User.Claims.Where(a => a.Type == "email").Select(e => e.Value).FirstOrDefault(),
                full_name = this.User.Claims.Where(a => a.Type == "full_name").Select(e => e.Value).FirstOrDefault(),
                exp = this.User.Claims.Where(a => a.Type == "exp").Select(e => Convert.ToInt32(e.Value)).FirstOrDefault(),
                nbf = this.User.Claims.Where(a => a.Type == "nbf").Select(e => Convert.ToInt32(e.Value)).FirstOrDefault(),
                userinfo_guid = this.User.Claims.Where(a => a.Type == "userinfo_guid").Select(e => e.Value).FirstOrDefault()
            };
            // A missing exp claim reads as FirstOrDefault's 0, which marks the token invalid.
            if (myUser.exp == 0)
            {
                jwt_str = "Jwt Token不合法";
                jwtlife = false;
            }
            else
            {
                Double timeSpan = myUser.exp;

                // The refresh threshold is now minus eight hours plus ten minutes, taken as epoch
                // seconds, so the comparison treats the host clock as eight hours ahead of UTC. A
                // token expiring five minutes ahead falls under it and is reissued; one expiring
                // thirty minutes ahead does not, and jwt_str stays unset.
                DateTime local = DateTime.Now;
                local = local.AddHours(-8);
                local = local.AddMinutes(10);

                if (timeSpan <= (local.Subtract(new DateTime(1970, 1, 1))).TotalSeconds)
                {
                    jwtlife = true;
                    var jwt_login = new JwtLogin()
                    {
                        account = myUser.account,
                        email = myUser.email,
                        full_name = myUser.full_name,
                        userinfo_guid = myUser.userinfo_guid,
                    };
                    //將信封交給LocalWorkersOfJwtHelper類別產生出來的實體，請她給我們token
                    jwt_str = jwt.GenerateToken(jwt_login).token;
                }

            }
            base.OnActionExecuting(filterContext);
        }
    }
}
