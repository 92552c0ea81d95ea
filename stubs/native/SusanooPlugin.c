/* Stand-in for libSusanooPlugin.so (the game's native base/battle engine, S/SusanooPlugin.cs): holds the objects it is given and reports them;
   its battle is plain: every attack_speed frames of its life each offense unit takes its attack_point (master_field_military_level)
   off the hp of the nearest standing defense building (master_field_object_level hp, or the map object's "hp"), which falls at 0;
   a placed lord's skill charges in CHARGE_FRAMES and, used once, knocks one down; the destruction rate is the share knocked down. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define VERSION 32
#define MIN_VERSION 32
#define FRAME_RATE 30
#define MAX_SLOTS 4096
#define DEFAULT_MAP_SIZE 44 /* SusanooConstants.MAP_WIDTH / MAP_HEIGHT */

/* Team (low byte of MapObject.team) */
#define TEAM_OFFENSE 1
#define TEAM_DEFENSE 2
#define MAX_UNION_UNITS 64
#define KNOCK_DOWN 0x7fffffff /* a lord skill's blow: all the hp there is */
#define CHARGE_FRAMES 90
#define SKILL_PHASE_FRAMES 30 /* prologue, action and epilogue each */
/* SusanooPlugin.Animation */
#define AN_IDLE 0
#define AN_DEAD 1
#define AN_SKILL_PROLOGUE 10
/* SusanooPlugin.Status.State */
#define BS_DESTROYED_ALL 3
/* SusanooPlugin.LordStatus */
#define LS_HEALTHY 0
#define LS_NOT_INITIALIZED 3
/* SusanooPlugin.State */
#define ST_IDLE 0
#define ST_DEAD 1
#define ST_SKILL_PROLOGUE 7
#define ST_SELECTED 15
#define ST_FLOATING_CAN_PLACE 16
#define ST_FLOATING_CANNOT_PLACE 17
#define ST_FLOATING_BUTTON_CAN_PLACE 18
#define ST_FLOATING_BUTTON_CANNOT_PLACE 19
#define ST_BUILDING 22
#define ST_UPGRADING 23
#define ST_REMOVING 24
#define ST_REPAIRING 25
#define ST_RESTORING 29
/* SusanooPlugin.GridState bits */
#define GS_FENCE 0x1
#define GS_FLOATING_FENCE 0x2
#define GS_TERRITORY 0x4
/* SusanooPlugin.ViewState */
#define VS_SELECTED 1
#define VS_CURSOR 2
#define VS_CURSOR_WITH_BUTTON 3
/* MasterFieldObject.ObjectType values the grid cares about */
#define OT_FENCE 1
#define OT_GENERAL 2
#define OT_RESOURCE 3
#define OT_ARTILLERY 4
#define OT_GENERAL_RESOURCE 13
#define OT_SOLDIER 6
#define OT_LORD 7
#define OT_NATURE 8
#define OT_WORKER 9
#define OT_ALCHEMIST 10
/* Master ids the C# names as constants (UserData/Map.cs) */
#define ID_LORD_SQUARE 107000
#define ID_ALCHEMIST_HOUSE 109000

typedef struct { float x, y, z; } Vector3;

#pragma pack(push, 1)
typedef struct {
    int32_t id, team, state, stateTimer, animation, hp, maxHp;
    uint32_t fieldObjectId;
    int32_t level;
    Vector3 position, target;
    int32_t targetId, typeSpecific, reserved;
    uint64_t fieldLayoutId, statusFlag, statusTrigger;
} MapObject;
typedef struct {
    int32_t frame, battleEndFrame, cutinFrames, numObjects, state, destructionRate, numStaticObjects,
        numMaterias, numOrbs, numTrophiesToGainOnWin, numTrophiesToGainOnLose,
        numOffenseUnitsCommitted, numOffenseUnitsKilled, numDefenseUnitsCommitted,
        numDefenseUnitsKilled, numDarkLords, resourceMonsterHp, numLevel1Runes, numLevel2Runes,
        numLevel3Runes, numAlchemists, numIdleAlchemists, offenseUnitCostLimit,
        currentOffenseUnitCost, numTreasureBoxes;
} Status;
typedef struct { int32_t active; float radius; Vector3 position; int32_t repeat; } ActiveSkillStatus;
typedef struct { uint32_t fieldObjectId; int32_t level, quantity, initialQuantity; } StockUnit;
typedef struct { int32_t materia, orb; } ResourceStatus;
typedef struct {
    int32_t id, mapObjectId, militaryLevelId;
    Vector3 position, previousPosition, from, to, actualTargetPosition;
    int32_t fireFrame, reachFrame;
    float distance, verticalForce;
    int32_t numDamagedObjects, orbitType, targetId;
} ProjectileObject;
typedef struct { uint64_t player_id; int32_t reserved, type; Vector3 position; uint32_t comment_id; } DecorationObject;
#pragma pack(pop)

_Static_assert(sizeof(MapObject) == 96, "MapObject layout");
_Static_assert(sizeof(Status) == 100, "Status layout");
_Static_assert(sizeof(ActiveSkillStatus) == 24, "ActiveSkillStatus layout");
_Static_assert(sizeof(StockUnit) == 16, "StockUnit layout");
_Static_assert(sizeof(ProjectileObject) == 100, "ProjectileObject layout");
_Static_assert(sizeof(DecorationObject) == 32, "DecorationObject layout");

typedef void (*StringCallback)(const char *);
typedef void (*UIntCallback)(uint32_t);
typedef void (*KeyValueCallback)(int32_t, const char *);

/* target: the object an alchemist house works on (-1 none); lord: the lord standing on a lord square (-1 none);
   born: the frame it was added; skillFrame: the frame its lord skill went (-1 not yet); buildingSoldier: 1 + the gate a soldier stands at (0 none). */
typedef struct { int used; MapObject o; uint64_t playerId; int viewState; int buildingSoldier; int size, type; int target, lord; uint64_t targetLayout; ResourceStatus resources; int born, skillFrame; } Slot;
typedef struct { uint32_t id; int size, type; } MasterRow;
/* A master_field_object_level row with its master_field_military_level's attack_point and attack_speed (frames per attack, 0: none). */
typedef struct { uint32_t id, fieldObjectId; int level, hp, attack, speed; } LevelRow;
/* A union unit an offense player brings (battle JSON players.offense[].union_unit), until it is released. */
typedef struct { uint64_t playerId; uint32_t fieldObjectId; int level, quantity; } UnionUnit;

/* Kept only: this stand-in raises no errors, sounds or events. The C# side does not keep its
   delegates alive, so calling them after a collection would not be safe anyway. */
static StringCallback sError, sWarning;
static UIntCallback sSound;
static KeyValueCallback sKeyValue;

static MasterRow *sMaster;
static int sMasterCount;
static LevelRow *sLevels;
static int sLevelCount;

static Slot sSlots[MAX_SLOTS];
static int sSlotCount;           /* slots handed out so far; ids are slot indices, never reused */
static MapObject *sBuffer;       /* the caller's array given to SU_Init, rewritten by SU_Update */
static int sBufferSize;
static ProjectileObject *sProjectiles;
static int sProjectileSize;
static StockUnit *sStock;
static int sStockSize;
static int sWidth = DEFAULT_MAP_SIZE, sHeight = DEFAULT_MAP_SIZE;
static int sFrame;
static UnionUnit sUnion[MAX_UNION_UNITS];
static int sUnionCount;

/* ---- a tiny JSON scanner: enough to walk objects and arrays and read numbers ---- */

static const char *ws(const char *p)
{
    while (p && (*p == ' ' || *p == '\t' || *p == '\n' || *p == '\r')) p++;
    return p;
}

static const char *skip_string(const char *p)
{
    for (p++; *p && *p != '"'; p++)
        if (*p == '\\' && p[1]) p++;
    return *p ? p + 1 : p;
}

/* Skips one value starting at p; returns the position after it. */
static const char *skip(const char *p)
{
    int depth = 0;
    p = ws(p);
    do {
        if (*p == '"') { p = skip_string(p); continue; }
        if (*p == '{' || *p == '[') depth++;
        else if (*p == '}' || *p == ']') depth--;
        else if (depth == 0) {
            while (*p && *p != ',' && *p != '}' && *p != ']') p++;
            return p;
        }
        if (*p) p++;
    } while (*p && depth > 0);
    return p;
}

/* Value of key in the object at p ('{'), or NULL. */
static const char *member(const char *p, const char *key)
{
    size_t n = strlen(key);
    p = ws(p);
    if (!p || *p != '{') return NULL;
    p = ws(p + 1);
    while (*p == '"') {
        const char *k = p + 1, *end = skip_string(p);
        int match = (size_t)(end - 1 - k) == n && strncmp(k, key, n) == 0;
        p = ws(end);
        if (*p != ':') return NULL;
        p = ws(p + 1);
        if (match) return p;
        p = ws(skip(p));
        if (*p != ',') return NULL;
        p = ws(p + 1);
    }
    return NULL;
}

/* Next element of an array: call with the '[' first, then with the previous element. */
static const char *element(const char *p, int first)
{
    p = ws(p);
    if (!p) return NULL;
    if (first) {
        if (*p != '[') return NULL;
    } else {
        p = ws(skip(p));
        if (*p != ',') return NULL;
    }
    p = ws(p + 1);
    return (*p == ']' || *p == 0) ? NULL : p;
}

static uint64_t u64(const char *p, uint64_t fallback)
{
    char *end;
    uint64_t v;
    p = ws(p);
    if (!p) return fallback;
    if (*p == '"') p++;
    if (*p == 't') return 1;
    if (*p == '-') return (uint64_t)strtoll(p, &end, 10);
    v = strtoull(p, &end, 10);
    return end == p ? fallback : v;
}

static int64_t num(const char *obj, const char *key, int64_t fallback)
{
    return (int64_t)u64(member(obj, key), (uint64_t)fallback);
}

/* ---- registry ---- */

static const MasterRow *master_row(uint32_t id)
{
    int i;
    for (i = 0; i < sMasterCount; i++)
        if (sMaster[i].id == id) return &sMaster[i];
    return NULL;
}

static const LevelRow *level_row(uint32_t fieldObjectId, int level)
{
    int i;
    for (i = 0; i < sLevelCount; i++)
        if (sLevels[i].fieldObjectId == fieldObjectId && sLevels[i].level == level) return &sLevels[i];
    return NULL;
}

/* Size and type of the slot's object from the master (size 1, no type when the master lacks it). */
static void classify(Slot *s)
{
    const MasterRow *m = master_row(s->o.fieldObjectId);
    s->size = m && m->size > 0 ? m->size : 1;
    s->type = m ? m->type : 0;
}

static int is_unit(const Slot *s)
{
    return s->type == OT_SOLDIER || s->type == OT_LORD || s->type == OT_WORKER || s->type == OT_ALCHEMIST;
}

/* An object under the placement cursor hovers: it takes no cells until it is put down. */
static int floating(const Slot *s)
{
    return s->viewState == VS_CURSOR || s->viewState == VS_CURSOR_WITH_BUTTON;
}

/* Units walk about and take no cells. */
static int occupies(const Slot *s)
{
    return s->used && !is_unit(s) && !floating(s);
}

/* A size-n object at (x, y) covers x-n+1..x and y-n+1..y, as the client's Map does. */
static int covers(const Slot *s, int x, int y)
{
    int px = (int)s->o.position.x, py = (int)s->o.position.y, n = s->size;
    return x <= px && x > px - n && y <= py && y > py - n;
}

/* The object taking cell (x, y), other than slot except; -1 when the cell is free. */
static int slot_at_except(int x, int y, int except)
{
    int i;
    for (i = sSlotCount - 1; i >= 0; i--)
        if (i != except && occupies(&sSlots[i]) && covers(&sSlots[i], x, y)) return i;
    return -1;
}

static int slot_at(int x, int y)
{
    return slot_at_except(x, y, -1);
}

static int is_house(const Slot *s)
{
    return s->used && s->o.fieldObjectId == ID_ALCHEMIST_HOUSE && !floating(s);
}

static Slot *slot(int id)
{
    return id >= 0 && id < sSlotCount && sSlots[id].used ? &sSlots[id] : NULL;
}

/* Can object i stay where it is: inside the map, on cells no other object takes (a unit only needs the map)? */
static int can_place(int i)
{
    const Slot *s = &sSlots[i];
    int px = (int)s->o.position.x, py = (int)s->o.position.y, n = is_unit(s) ? 1 : s->size, x, y;
    if (px - n + 1 < 0 || py - n + 1 < 0 || px >= sWidth || py >= sHeight) return 0;
    for (x = px - n + 1; x <= px && !is_unit(s); x++)
        for (y = py - n + 1; y <= py; y++)
            if (slot_at_except(x, y, i) >= 0) return 0;
    return 1;
}

/* The state reported for slot i: the view state (selected, under the cursor) shows over the stored one. */
static int reported_state(int i)
{
    switch (sSlots[i].viewState) {
    case VS_SELECTED: return ST_SELECTED;
    case VS_CURSOR: return can_place(i) ? ST_FLOATING_CAN_PLACE : ST_FLOATING_CANNOT_PLACE;
    case VS_CURSOR_WITH_BUTTON: return can_place(i) ? ST_FLOATING_BUTTON_CAN_PLACE : ST_FLOATING_BUTTON_CANNOT_PLACE;
    default: return sSlots[i].o.state;
    }
}

static void put(int i)
{
    if (!sBuffer || i >= sBufferSize) return;
    if (sSlots[i].used) {
        sBuffer[i] = sSlots[i].o;
        sBuffer[i].state = reported_state(i);
        /* A house whose alchemist is out reports typeSpecific 1 (Map/Building.cs plays the castle's action at 0). */
        if (is_house(&sSlots[i])) sBuffer[i].typeSpecific = sSlots[i].target >= 0;
    } else {
        memset(&sBuffer[i], 0, sizeof(MapObject));
        sBuffer[i].id = -1;
    }
}

static int add(uint64_t playerId, int team, uint32_t fieldObjectId, int level, Vector3 pos, int state, uint64_t layoutId)
{
    Slot *s;
    if (sSlotCount >= MAX_SLOTS || (sBuffer && sSlotCount >= sBufferSize)) return -1;
    s = &sSlots[sSlotCount];
    memset(s, 0, sizeof(*s));
    s->used = 1;
    s->playerId = playerId;
    s->o.id = sSlotCount;
    s->o.team = team;
    s->o.state = state;
    s->o.fieldObjectId = fieldObjectId;
    s->o.level = level;
    s->o.position = pos;
    s->o.target = pos;
    s->o.targetId = -1;
    s->o.fieldLayoutId = layoutId;
    s->target = -1;
    s->lord = -1;
    s->born = sFrame;
    s->skillFrame = -1;
    s->o.hp = s->o.maxHp = level_row(fieldObjectId, level) ? level_row(fieldObjectId, level)->hp : 0;
    classify(s);
    put(sSlotCount);
    return sSlotCount++;
}

/* ---- the plain battle ---- */

static int side(const Slot *s)
{
    return s->o.team & 0xff;
}

/* A defense building: what the destruction rate counts (fences, traps, nature and units do not). */
static int is_building(const Slot *s)
{
    return s->used && side(s) == TEAM_DEFENSE && !floating(s)
        && (s->type == OT_GENERAL || s->type == OT_RESOURCE || s->type == OT_ARTILLERY || s->type == OT_GENERAL_RESOURCE);
}

/* Takes damage off the hp of the standing building nearest to slot i; at 0 it is down: dead, its materia and orb taken. */
static void hit_nearest(int i, int damage)
{
    int j, best = -1;
    float bestDistance = 0;
    for (j = 0; j < sSlotCount; j++) {
        float dx = sSlots[j].o.position.x - sSlots[i].o.position.x, dy = sSlots[j].o.position.y - sSlots[i].o.position.y;
        if (!is_building(&sSlots[j]) || sSlots[j].o.state == ST_DEAD) continue;
        if (best < 0 || dx * dx + dy * dy < bestDistance) {
            best = j;
            bestDistance = dx * dx + dy * dy;
        }
    }
    if (best < 0) return;
    sSlots[i].o.targetId = best;
    sSlots[i].o.target = sSlots[best].o.position;
    sSlots[best].o.hp = sSlots[best].o.hp > damage ? sSlots[best].o.hp - damage : 0;
    if (sSlots[best].o.hp > 0) return;
    sSlots[best].o.state = ST_DEAD;
    sSlots[best].o.animation = AN_DEAD;
    memset(&sSlots[best].resources, 0, sizeof(ResourceStatus));
}

/* One frame: every offense unit hits a building each attack_speed frames of its life; a lord's skill goes through
   prologue, action and epilogue (its action knocks one down), then the lord idles. */
static void battle_step(void)
{
    int i;
    for (i = 0; i < sSlotCount; i++) {
        Slot *s = &sSlots[i];
        int age = sFrame - s->born, skillAge = sFrame - s->skillFrame;
        const LevelRow *l;
        if (!s->used || side(s) != TEAM_OFFENSE || !is_unit(s)) continue;
        l = level_row(s->o.fieldObjectId, s->o.level);
        if (age > 0 && l && l->speed > 0 && age % l->speed == 0) hit_nearest(i, l->attack);
        if (s->skillFrame < 0) continue;
        if (skillAge == SKILL_PHASE_FRAMES) hit_nearest(i, KNOCK_DOWN);
        s->o.state = skillAge < 3 * SKILL_PHASE_FRAMES ? ST_SKILL_PROLOGUE + skillAge / SKILL_PHASE_FRAMES : ST_IDLE;
        s->o.animation = skillAge < 3 * SKILL_PHASE_FRAMES ? AN_SKILL_PROLOGUE + skillAge / SKILL_PHASE_FRAMES : AN_IDLE;
    }
}

/* The newest lord of that kind the player put in the battle, -1 when none. */
static int lord_of(uint64_t playerId, uint32_t fieldObjectId)
{
    int i;
    for (i = sSlotCount - 1; i >= 0; i--)
        if (sSlots[i].used && side(&sSlots[i]) == TEAM_OFFENSE && sSlots[i].type == OT_LORD
            && sSlots[i].playerId == playerId && sSlots[i].o.fieldObjectId == fieldObjectId) return i;
    return -1;
}

/* Map.MapObject.State (JSON "state") to SusanooPlugin.State. */
static int engine_state(int64_t mapState)
{
    switch (mapState) {
    case 1: return ST_BUILDING;
    case 2: return ST_UPGRADING;
    case 3: return ST_REMOVING;
    case 4: return ST_REPAIRING;
    case 7: return ST_RESTORING;
    default: return ST_IDLE;
    }
}

/* ---- entry points ---- */

int SU_GetVersion(void) { return VERSION; }

int SU_GetMinimumVersion(void) { return MIN_VERSION; }

int SU_GetFrameRate(void) { return FRAME_RATE; }

void SU_SetCallbacks(StringCallback error, StringCallback warning, UIntCallback sound, KeyValueCallback keyValue)
{
    sError = error;
    sWarning = warning;
    sSound = sound;
    sKeyValue = keyValue;
}

/* FNV-1a 64 of the version string, as 16 hex digits. */
void SU_GetHash(uint8_t *buffer, int bufferSize)
{
    static const char hex[] = "0123456789abcdef";
    const char *v = "SusanooPlugin 32";
    uint64_t h = 1469598103934665603ULL;
    int i;
    for (; *v; v++) h = (h ^ (uint8_t)*v) * 1099511628211ULL;
    if (!buffer || bufferSize <= 0) return;
    memset(buffer, 0, (size_t)bufferSize);
    for (i = 0; i < 16 && i < bufferSize - 1; i++) buffer[i] = (uint8_t)hex[(h >> (60 - 4 * i)) & 0xf];
}

/* Category-2 master: keeps id, size and type of each master_field_object row, hp of each level row and its
   military row's attack. 0 on success. */
int SU_LoadMaster(const char *master)
{
    const char *rows, *r;
    int n = 0;
    if (!master || *ws(master) != '{') return -1;
    free(sMaster);
    sMaster = NULL;
    sMasterCount = 0;
    free(sLevels);
    sLevels = NULL;
    sLevelCount = 0;
    for (r = element(member(master, "master_field_object_level"), 1); r; r = element(r, 0)) n++;
    if (n > 0 && !(sLevels = calloc((size_t)n, sizeof(LevelRow)))) return -1;
    for (r = element(member(master, "master_field_object_level"), 1); r && n > 0; r = element(r, 0)) {
        LevelRow *l = &sLevels[sLevelCount++];
        l->id = (uint32_t)num(r, "id", 0);
        l->fieldObjectId = (uint32_t)num(r, "master_field_object_id", 0);
        l->level = (int)num(r, "field_object_level", 1);
        l->hp = (int)num(r, "hp", 0);
    }
    for (r = element(member(master, "master_field_military_level"), 1); r; r = element(r, 0))
        for (n = 0; n < sLevelCount; n++)
            if (sLevels[n].id == (uint32_t)num(r, "master_field_object_level_id", 0)) {
                sLevels[n].attack = (int)num(r, "attack_point", 0);
                sLevels[n].speed = (int)num(r, "attack_speed", 0);
            }
    n = 0;
    rows = member(master, "master_field_object");
    for (r = element(rows, 1); r; r = element(r, 0)) n++;
    if (n > 0 && !(sMaster = calloc((size_t)n, sizeof(MasterRow)))) return -1;
    for (r = element(rows, 1); r && n > 0; r = element(r, 0)) {
        MasterRow *m = &sMaster[sMasterCount++];
        m->id = (uint32_t)num(r, "id", 0);
        m->size = (int)num(r, "size", 1);
        m->type = (int)num(r, "type", 0);
    }
    for (n = 0; n < sSlotCount; n++) classify(&sSlots[n]);
    return 0;
}

/* json: the player field JSON; its "map" holds width, height and the objects. Returns the count. */
int SU_Init(const char *json, int bufferSize, MapObject *buffer, uint64_t playerId)
{
    const char *map = json ? member(json, "map") : NULL, *list, *o;
    int i;
    sSlotCount = 0;
    sFrame = 0;
    sBuffer = buffer;
    sBufferSize = bufferSize;
    /* A new engine: the projectile and stock buffers of the one before (a battle left by a restart) are gone. */
    sProjectiles = NULL; sProjectileSize = 0; sStock = NULL; sStockSize = 0;
    if (!map) map = json; /* a bare map object works too */
    sWidth = (int)num(map, "width", DEFAULT_MAP_SIZE);
    sHeight = (int)num(map, "height", DEFAULT_MAP_SIZE);
    list = member(map, "objects");
    if (!list) list = member(map, "static_field_object");
    for (o = element(list, 1); o; o = element(o, 0)) {
        const char *u;
        int id;
        Vector3 pos;
        pos.x = (float)num(o, "x", 0);
        pos.y = (float)num(o, "y", 0);
        pos.z = 0;
        id = add(playerId, TEAM_DEFENSE, (uint32_t)num(o, "master_field_object_id", 0),
                 (int)num(o, "field_object_level", 1), pos, engine_state(num(o, "state", 0)),
                 (uint64_t)num(o, "field_layout_id", 0));
        if (id < 0) break;
        sSlots[id].o.hp = sSlots[id].o.maxHp = (int32_t)num(o, "hp", sSlots[id].o.hp);
        /* A battle map names the units kept in an object ("unit": the lord on a lord square); they stand on it. */
        for (u = element(member(o, "unit"), 1); u; u = element(u, 0)) {
            int n, lord = -1;
            for (n = (int)num(u, "quantity", 1); n > 0 && sSlotCount < MAX_SLOTS; n--)
                lord = add(playerId, TEAM_DEFENSE, (uint32_t)num(u, "master_field_object_id", 0), (int)num(u, "field_object_level", 1), pos, ST_IDLE, 0);
            if (lord >= 0) sSlots[id].lord = lord;
        }
        sSlots[id].targetLayout = is_house(&sSlots[id]) ? (uint64_t)num(o, "target_field_layout_id", 0) : 0;
        sSlots[id].resources.materia = (int32_t)num(o, "materia", 0);
        sSlots[id].resources.orb = (int32_t)num(o, "orb", 0);
    }
    /* A house at work names its target by layout id (0: idle); the engine keeps the target's id. */
    for (i = 0; i < sSlotCount; i++) {
        int t;
        for (t = 0; sSlots[i].targetLayout != 0 && t < sSlotCount; t++)
            if (t != i && sSlots[t].o.fieldLayoutId == sSlots[i].targetLayout) sSlots[i].target = t;
    }
    sUnionCount = 0;
    for (o = element(member(member(json, "players"), "offense"), 1); o; o = element(o, 0)) {
        const char *u;
        for (u = element(member(o, "union_unit"), 1); u && sUnionCount < MAX_UNION_UNITS; u = element(u, 0)) {
            UnionUnit *unit = &sUnion[sUnionCount++];
            unit->playerId = (uint64_t)num(o, "player_id", 0);
            unit->fieldObjectId = (uint32_t)num(u, "master_field_object_id", 0);
            unit->level = (int)num(u, "field_object_level", num(u, "soldier_level", 1));
            unit->quantity = (int)num(u, "quantity", 1);
        }
    }
    for (i = 0; buffer && i < bufferSize; i++) put(i);
    return sSlotCount;
}

void SU_Destroy(void)
{
    sSlotCount = 0;
    sUnionCount = 0;
    sBuffer = NULL;
    sBufferSize = 0;
    sProjectiles = NULL;
    sProjectileSize = 0;
    sStock = NULL;
    sStockSize = 0;
    sFrame = 0;
}

void SU_Update(void)
{
    int i;
    sFrame++;
    battle_step();
    for (i = 0; i < sSlotCount; i++) put(i);
    for (i = 0; sProjectiles && i < sProjectileSize; i++) sProjectiles[i].id = -1;
}

void SU_GetStatus(Status *status)
{
    int i, buildings = 0, down = 0;
    memset(status, 0, sizeof(*status));
    status->frame = sFrame;
    status->numObjects = sSlotCount;
    for (i = 0; i < sSlotCount; i++) {
        if (!sSlots[i].used) continue;
        if (occupies(&sSlots[i])) status->numStaticObjects++;
        if (is_building(&sSlots[i])) {
            buildings++;
            down += sSlots[i].o.state == ST_DEAD;
        }
        if (side(&sSlots[i]) == TEAM_DEFENSE) {
            status->numMaterias += sSlots[i].resources.materia;
            status->numOrbs += sSlots[i].resources.orb;
        }
        if (side(&sSlots[i]) == TEAM_OFFENSE && is_unit(&sSlots[i])) status->numOffenseUnitsCommitted++;
        if (!is_house(&sSlots[i])) continue;
        status->numAlchemists++;
        if (sSlots[i].target < 0) status->numIdleAlchemists++;
    }
    status->destructionRate = buildings > 0 ? down * 100 / buildings : 0;
    if (buildings > 0 && down == buildings) status->state = BS_DESTROYED_ALL;
}

int SU_AddObject(uint64_t playerId, int team, uint32_t fieldObjectId, int level, Vector3 *position)
{
    return add(playerId, team, fieldObjectId, level, *position, ST_IDLE, 0);
}

int SU_GetGridState(int x, int y)
{
    int i, state = 0;
    for (i = 0; i < sSlotCount; i++) {
        const Slot *s = &sSlots[i];
        if (!s->used || is_unit(s) || !covers(s, x, y)) continue;
        if (floating(s)) {
            if (s->type == OT_FENCE) state |= GS_FLOATING_FENCE;
            continue;
        }
        if (s->type == OT_FENCE) state |= GS_FENCE;
        if (s->type != OT_NATURE) state |= GS_TERRITORY;
    }
    return state;
}

int SU_IsFence(int x, int y)
{
    return (SU_GetGridState(x, y) & GS_FENCE) != 0;
}

/* An object placed at that cell, else one covering it, else a unit standing there. */
int SU_GetIdByPosition(Vector3 *position)
{
    int x = (int)position->x, y = (int)position->y, i, unit = -1;
    for (i = sSlotCount - 1; i >= 0; i--) {
        if (!sSlots[i].used || (int)sSlots[i].o.position.x != x || (int)sSlots[i].o.position.y != y) continue;
        if (occupies(&sSlots[i])) return i;
        if (unit < 0) unit = i;
    }
    i = slot_at(x, y);
    return i >= 0 ? i : unit;
}

int SU_SetState(int id, int state)
{
    Slot *s = slot(id);
    if (!s) return -1;
    s->o.state = state;
    put(id);
    return 0;
}

int SU_SetLevel(int id, int level)
{
    Slot *s = slot(id);
    if (!s) return -1;
    s->o.level = level;
    put(id);
    return 0;
}

int SU_SetViewState(int id, int viewState)
{
    Slot *s = slot(id);
    if (!s) return -1;
    s->viewState = viewState;
    put(id);
    return 0;
}

/* 0 (Data.Error.NoError) when the object may stay at the new cell, 1 when it may not (MapTap keeps it hovering). */
int SU_MoveObject(int id, Vector3 *position)
{
    Slot *s = slot(id);
    if (!s) return -1;
    s->o.position = *position;
    s->o.target = *position;
    put(id);
    if (s->lord >= 0) SU_MoveObject(s->lord, position);
    return can_place(id) ? 0 : 1;
}

/* A lord goes with its square; a house whose target goes is idle again. */
int SU_RemoveObject(int id)
{
    Slot *s = slot(id);
    int i;
    if (!s) return -1;
    s->used = 0;
    put(id);
    if (s->lord >= 0) SU_RemoveObject(s->lord);
    for (i = 0; i < sSlotCount; i++) {
        if (sSlots[i].target == id) {
            sSlots[i].target = -1;
            put(i);
        }
        if (sSlots[i].lord == id) sSlots[i].lord = -1;
    }
    return 0;
}

/* Is the size-n square whose highest cell is (x, y) inside the map and free? */
static int square_free(int n, int x, int y)
{
    int i, j;
    if (x - n + 1 < 0 || y - n + 1 < 0 || x >= sWidth || y >= sHeight) return 0;
    for (i = 0; i < n; i++)
        for (j = 0; j < n; j++)
            if (slot_at(x - i, y - j) >= 0) return 0;
    return 1;
}

/* Searches rings around position outward; takes the nearest free square of the first ring that has one. */
int SU_FindClosestAvailablePosition(int size, Vector3 *position)
{
    int cx = (int)position->x, cy = (int)position->y, r, dx, dy;
    int limit = (sWidth > sHeight ? sWidth : sHeight) * 2;
    if (size < 1) size = 1;
    for (r = 0; r <= limit; r++) {
        int best = -1, bx = 0, by = 0;
        for (dx = -r; dx <= r; dx++) {
            for (dy = -r; dy <= r; dy++) {
                if (abs(dx) != r && abs(dy) != r) continue;
                if (square_free(size, cx + dx, cy + dy) && (best < 0 || dx * dx + dy * dy < best)) {
                    best = dx * dx + dy * dy;
                    bx = cx + dx;
                    by = cy + dy;
                }
            }
        }
        if (best >= 0) {
            position->x = (float)bx;
            position->y = (float)by;
            return 1;
        }
    }
    return 0;
}

/* The materia and orb the object was given in the map JSON (none once it is knocked down). */
int SU_GetResourceStatus(int id, ResourceStatus *status)
{
    Slot *s = slot(id);
    memset(status, 0, sizeof(*status));
    if (!s) return -1;
    *status = s->resources;
    return 0;
}

void SU_SetProjectileBuffer(int bufferSize, ProjectileObject *buffer)
{
    int i;
    sProjectiles = buffer;
    sProjectileSize = buffer ? bufferSize : 0;
    for (i = 0; i < sProjectileSize; i++) sProjectiles[i].id = -1;
}

int SU_SetStockUnitBuffer(uint64_t playerId, int bufferSize, StockUnit *buffer)
{
    (void)playerId;
    sStock = buffer;
    sStockSize = buffer ? bufferSize : 0;
    return 0;
}

/* ---- battle, skills and decorations: what the plain battle does not model reports nothing ---- */

void SU_QuitBattle(void) {}

void SU_Evacuate(void) {}

int SU_IsPaused(void) { return 0; }

int SU_IsValidProjectile(int id) { (void)id; return 0; }

/* position in grid coordinates (GridPosition.ToGridCordinateFromHitPoint); its cell rounds up as Grid.ToGrid does.
   A unit may land inside the map on a cell no object takes and outside the territory. */
int SU_CanPlaceOffenseUnit(Vector3 *position)
{
    int x = (int)position->x, y = (int)position->y;
    if ((float)x < position->x) x++;
    if ((float)y < position->y) y++;
    if (x < 0 || y < 0 || x >= sWidth || y >= sHeight) return 0;
    return slot_at(x, y) < 0 && (SU_GetGridState(x, y) & GS_TERRITORY) == 0;
}

int SU_HasUnionUnits(uint64_t playerId)
{
    int i;
    for (i = 0; i < sUnionCount; i++)
        if (sUnion[i].playerId == playerId && sUnion[i].quantity > 0) return 1;
    return 0;
}

/* Puts every union unit the player still holds at position: 0, or -1 when there are none. */
int SU_ReleaseUnionUnits(uint64_t playerId, Vector3 *position)
{
    int i;
    if (!SU_HasUnionUnits(playerId)) return -1;
    for (i = 0; i < sUnionCount; i++)
        for (; sUnion[i].playerId == playerId && sUnion[i].quantity > 0; sUnion[i].quantity--)
            if (add(playerId, TEAM_OFFENSE, sUnion[i].fieldObjectId, sUnion[i].level, *position, ST_IDLE, 0) < 0) return 0;
    return 0;
}

/* The player's lord uses its skill once, when charged: 0, else -1. */
int SU_ActivateLordSkill2(uint64_t playerId, uint32_t fieldObjectId)
{
    int i = lord_of(playerId, fieldObjectId);
    if (i < 0 || sSlots[i].skillFrame >= 0 || sFrame - sSlots[i].born < CHARGE_FRAMES) return -1;
    sSlots[i].skillFrame = sFrame;
    sSlots[i].o.state = ST_SKILL_PROLOGUE;
    sSlots[i].o.animation = AN_SKILL_PROLOGUE;
    put(i);
    return 0;
}

/* charge 0-100 from the frames since the lord was put; used 1 once its skill went. Not put yet: NotInitialized. */
int SU_GetLordCharge(uint64_t playerId, uint32_t fieldObjectId, int level, int *charge, int *used)
{
    int i = lord_of(playerId, fieldObjectId), age;
    (void)level;
    *charge = 0;
    *used = 0;
    if (i < 0) return LS_NOT_INITIALIZED;
    age = sFrame - sSlots[i].born;
    *charge = age >= CHARGE_FRAMES ? 100 : age * 100 / CHARGE_FRAMES;
    *used = sSlots[i].skillFrame >= 0;
    return LS_HEALTHY;
}

/* A lord's skill: active during its three phases, around the lord; -1 for what is no lord. */
int SU_GetActiveSkillStatus(int id, ActiveSkillStatus *status)
{
    Slot *s = slot(id);
    memset(status, 0, sizeof(*status));
    if (!s || s->type != OT_LORD) return -1;
    status->active = s->skillFrame >= 0 && sFrame - s->skillFrame < 3 * SKILL_PHASE_FRAMES;
    status->radius = 3;
    status->position = s->o.position;
    return 0;
}

int SU_GetPassiveSkillRadius(int id, float *radius) { (void)id; *radius = 0; return -1; }

int SU_GetDrainPositionsSize(int targetId) { (void)targetId; return 0; }

int SU_GetDrainPosition(int targetId, Vector3 *positions) { (void)targetId; (void)positions; return 0; }

int SU_GetObjectSpeed(int targetId, float *attackSpeed, float *moveSpeed)
{
    *attackSpeed = 1;
    *moveSpeed = 1;
    return slot(targetId) ? 0 : -1;
}

int SU_Comment(uint64_t playerId, Vector3 *position, uint32_t commentId) { (void)playerId; (void)position; (void)commentId; return -1; }

int SU_AddPointer(uint64_t playerId, Vector3 *position) { (void)playerId; (void)position; return -1; }

int SU_GetDecorationStatusSize(void) { return 0; }

int SU_GetDecorationStatus(DecorationObject *decorations) { (void)decorations; return 0; }

/* Sends the alchemist of the first idle house to targetId; returns the house's id, -1 when none is idle. */
int SU_AllocateAlchemist(int targetId)
{
    int i;
    if (!slot(targetId)) return -1;
    for (i = 0; i < sSlotCount; i++) {
        if (is_house(&sSlots[i]) && sSlots[i].target < 0) {
            sSlots[i].target = targetId;
            put(i);
            return i;
        }
    }
    return -1;
}

/* Calls the alchemist of house alchemistId home: 0, or -1 when that is no house at work. */
int SU_FreeAlchemist(int alchemistId)
{
    Slot *s = slot(alchemistId);
    if (!s || !is_house(s) || s->target < 0) return -1;
    s->target = -1;
    put(alchemistId);
    return 0;
}

void SU_AddWorker(int random) { (void)random; }

int SU_UnsetLord(int lordSquareId);

/* Puts a lord of that kind and level on the square (replacing the one there); returns the lord's id, -1 on failure. */
int SU_SetLord(int lordSquareId, uint32_t fieldObjectId, int level)
{
    Slot *s = slot(lordSquareId);
    int id;
    if (!s) return -1;
    SU_UnsetLord(lordSquareId);
    id = add(s->playerId, s->o.team, fieldObjectId, level, s->o.position, ST_IDLE, 0);
    if (id >= 0) sSlots[lordSquareId].lord = id;
    return id;
}

/* Takes the lord off the square: 0, or -1 when it has none. */
int SU_UnsetLord(int lordSquareId)
{
    Slot *s = slot(lordSquareId);
    int lord;
    if (!s || s->lord < 0) return -1;
    lord = s->lord;
    s->lord = -1;
    return SU_RemoveObject(lord);
}

int SU_AddBuildingSoldier(uint32_t fieldObjectId, int level, Vector3 *position, int gateId)
{
    int id = add(0, TEAM_DEFENSE, fieldObjectId, level, *position, ST_IDLE, 0);
    if (id >= 0) sSlots[id].buildingSoldier = gateId + 1;
    return id;
}

/* Sends away the newest soldier of that kind standing in the base; returns its gate. */
int SU_SendBuildingSoldier(uint32_t fieldObjectId)
{
    int i;
    for (i = sSlotCount - 1; i >= 0; i--)
        if (sSlots[i].used && sSlots[i].buildingSoldier && sSlots[i].o.fieldObjectId == fieldObjectId) return SU_RemoveObject(i) < 0 ? -1 : sSlots[i].buildingSoldier - 1;
    return -1;
}
