/*
 * Defines an internal enumeration that names request kinds for sign-in, projects, datacards, users
 * and roles.
 */
using FenleBex.Model;
using System.Security.Cryptography;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json;

namespace FenleBex.Service
{
    /// <summary>
    /// Members have no explicit values, so they number from zero in declaration order, and
    /// inserting or reordering members changes any stored integer values.
    /// </summary>
    enum REQUEST_TYPE { SIGN_IN, GET_PROJECTS_BY_USER, GET_DATACARDS_BY_PROJECT_ID, GET_DATACARDS_BY_PROJECT_ID_AND_FILTER, GET_DATACARD_BY_ID, UPLOAD_PROJECT, UPLOAD_DATACARD, GET_USER_ROLES, CREATE_GUEST, CREATE_USER, ASSIGN_PROJECT_USER, CHANGE_DATACARD_STATUS, GET_ALL_AVAILABLE_PROJECTS, POST_SEARCH_FOR_USER, DELETE_DATACARD_IMAGE, SET_REVIEW_DATACARD, SET_FAVORITE_DATACARD};
}
