/*
 * Returns the view for the emergency device menu page from Index; the backend repository handed to
 * its constructor is kept in a read-only field.
 */
using System;
using Backend.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Repository.BackendRepository.Interface;

namespace Backend.Controllers
{
    public class EmergencyDeviceMenuController : MybaseController<EmergencyDeviceMenuController>
    {
        private readonly IBackendRepository backendRepository;
        public EmergencyDeviceMenuController(IBackendRepository backendRepository)
        {
            this.backendRepository = backendRepository;
        }
        
        public IActionResult Index()
        {
            // View() with no name resolves the view matching this action.
            return View();
        }
    }
}
