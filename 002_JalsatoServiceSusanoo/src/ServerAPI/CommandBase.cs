/*
 * Base class for server commands, holding a typed request created in the constructor, a response
 * filled from the server reply, and callbacks around sending and receiving. RequestPayload runs
 * onSend and then serializes the request. OnReceive reads "status" and either marks the command
 * for retry, hands off to the maintenance hook, or throws. On success it reports completed
 * missions, then passes the raw JSON to onReceive or deserializes it into response.
 */
using System;
using System.Collections.Generic;
using Jalsato.Ville;
using Jalsato.Ville.LitJson;

namespace Jalsato.Service.Susanoo.ServerAPI
{
    public abstract class CommandBase<REQ, RES> : ICommand where REQ : RequestBase<REQ>, new() where RES : ResponseBase<RES>, new()
    {
        public REQ request;

        public RES response;

        public Action onSend;

        public Action<string> onReceive;

        public int mission_complete;

        public string EndPoint
        {
            // The path comes from the runtime type's name, so a subclass that adds nothing still
            // gets its own endpoint.
            get { return TextUtility.CamelCaseToSeparated(GetType().Name, "/"); }
        }

        public virtual string Server
        {
            get { return AnimalMain.Instance.APIRoot; }
        }

        public virtual bool Blocking
        {
            get { return true; }
        }

        public virtual bool ShouldModifyCommandsInQueue
        {
            get { return false; }
        }

        public CommandBase()
        {
            request = new REQ();
            ShouldRetry = false;
        }

        public int RetryCount
        {
            get
            {
                // RetryCount and SetMessageId store their values straight into the request object
                // rather than keeping separate state.
                return request.retry_count;
            }
            set
            {
                request.retry_count = value;
            }
        }

        public bool ShouldRetry
        {
            get;
            set;
        }

        public virtual string RequestPayload()
        {
            if (onSend != null)
            {
                onSend();
            }
            return JsonMapper.ToJson(request);
        }

        public virtual RES ToObject(string json)
        {
            return JsonMapper.ToObject<RES>(json);
        }

        public virtual void OnReceive(string json, string request)
        {
            var jdata = JsonMapper.ToObject(json);
            var status = jdata["status"];
            if (status == null)
            {
                throw new ApplicationException(
                    String.Format("{0}: server response does not contain status field. {1}",
                        EndPoint,
                        json
                    )
                );
            }

            switch ((ResponseBase<RES>.Status) status.GetInt())
            {
                case ResponseBase<RES>.Status.ERROR:
                    // An error status sets ShouldRetry and leaves response as it was, without
                    // running onReceive.
                    ShouldRetry = true;
                    return;
                case ResponseBase<RES>.Status.SUCCESS:
                    break;
                case ResponseBase<RES>.Status.MAINTENANCE:
                    // Maintenance goes to the virtual hook; the base hook throws, while an
                    // override may let processing continue.
                    OnReceiveMaintenance(jdata);
                    return;
                default:
                    // Any other status value throws with the endpoint, the reply and the request
                    // text.
                    throw new ApplicationException(string.Format("{0}RES:{1}, REQ: {2}", EndPoint, json, request));
            }

            var missionComplete = jdata["mission_complete"];
            if (missionComplete != null)
            {
                // A mission count is passed on only when it is positive and user data exists.
                if (missionComplete.GetInt() > 0)
                {
                    if (AnimalMain.Instance.UserData != null)
                    {
                        AnimalMain.Instance.UserData.CompleteButUnseenMissionsHandler(missionComplete.GetInt());
                    }
                }
            }

            // When onReceive is set the reply is not deserialized, so response stays unfilled.
            if (onReceive != null)
            {
                onReceive(json);
            }
            else
            {
                response = ToObject(json);
            }
        }

        protected virtual void OnReceiveMaintenance(JsonData response)
        {
            AnimalMain.Instance.IsMaintenance = true;
            // The flag is set before the throw so that whatever catches the exception can see it.
            throw new SusanooException(response["message"].GetString(), true);
        }

        /// <summary>
        /// The base version has no queue logic and throws; ShouldModifyCommandsInQueue defaults to
        /// false alongside it.
        /// </summary>
        public virtual void ModifyQueue(Queue<ICommand> queue)
        {
            throw new NotImplementedException();
        }

        public void SetMessageId(int id)
        {
            request.msg_id = id;
        }
    }
}
