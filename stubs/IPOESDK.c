/* Stand-in for IPOESDK.dll, the PoE card's native SDK (a device's driver, which can't be had): each
 * card, found by its slot value, keeps what callers set and computes its answers from it.
 * Callers' buffers: texts 128 bytes; SYS_CFG and SW_CFG 16 bytes each (CFG_SIZE); counter 2 bytes
 * (COUNTERS): times powered up, times overloaded. Power limits in mW; power in W, V, A. */
#include <stdbool.h>
#include <stdint.h>
#include <string.h>
#include <time.h>

#define CFG_SIZE 16
#define COUNTERS 2
#define PORTS 4
#define BANKS 4
#define CARDS 8
#define SUPPLY_VOLTAGE 54.0f
#define BOARD_TEMP 45.0f

/* The powered device simulated on each port: its class and its draw in watts. */
static const struct { uint8_t poe_class; float draw; } device[PORTS] =
    { { 2, 6.5f }, { 3, 13.0f }, { 4, 25.5f }, { 1, 3.8f } };

enum { PWR_STATUS, PWR_GOOD, DET_DONE, CLASS_DONE, OVERLOAD, UNDERLOAD, STARTUP, CUR_LIMIT, EVENTS };

typedef struct
{
    uint8_t enabled, forced, mode, priority, hipw_mode, powered, overloaded;
    uint8_t counter[COUNTERS], event[EVENTS];
    int pre_defined_limit, current_limit;
    uint32_t limit_mw;
    float cutoff;
} port_t;

typedef struct
{
    int slot, used, open;
    uint16_t wdt_enabled;
    uint32_t wdt_timeout;
    double wdt_start;
    float temp_alarm;
    uint8_t over_temp, sys_cfg[CFG_SIZE], sw_cfg[CFG_SIZE];
    port_t port[PORTS];
    struct { float limit, max_v, min_v; uint8_t guard; } bank[BANKS];
} card_t;

static card_t cards[CARDS];

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static void power_on(card_t *c)
{
    int slot = c->slot, open = c->open;
    memset(c, 0, sizeof *c);
    c->slot = slot;
    c->used = 1;
    c->open = open;
    c->wdt_timeout = 60;
    c->wdt_start = now();
    c->temp_alarm = 70.0f;
    for (int i = 0; i < PORTS; i++)
        c->port[i].limit_mw = 30000;
    for (int i = 0; i < BANKS; i++)
        c->bank[i].limit = 60.0f, c->bank[i].max_v = 57.0f, c->bank[i].min_v = 44.0f, c->bank[i].guard = 2;
}

/* A card answers at a slot value with the EBus (bit 16) or SMBus (bit 17) flag. */
static card_t *find(int slot)
{
    if (!(slot & 0x30000))
        return NULL;
    for (int i = 0; i < CARDS; i++)
        if (!cards[i].used || cards[i].slot == slot)
        {
            if (!cards[i].used)
            {
                cards[i].slot = slot;
                power_on(&cards[i]);
            }
            return &cards[i];
        }
    return NULL;
}

static card_t *open_card(int slot)
{
    card_t *c = find(slot);
    return c && c->open ? c : NULL;
}

#define CARD(fail) card_t *c = open_card(slot); if (!c) return fail
#define PORT CARD(false); if (port >= PORTS) return false; port_t *p = &c->port[port]

/* The overTEMP event latches whenever the temperature is seen above the threshold. */
static bool hot(card_t *c)
{
    bool above = BOARD_TEMP > c->temp_alarm;
    if (above)
        c->over_temp = 1;
    return above;
}

static float port_power(const port_t *p, int port)
{
    float cap = p->limit_mw / 1000.0f;
    return !p->powered ? 0 : device[port].draw < cap ? device[port].draw : cap;
}

/* Applies a change of a port's settings: its power, its counters and its events. */
static void update(port_t *p, int port)
{
    uint8_t powered = p->enabled || p->forced;
    if (powered != p->powered)
    {
        p->event[PWR_STATUS] = p->event[PWR_GOOD] = 1;
        if (powered)
            p->counter[0]++;
    }
    p->powered = powered;
    uint8_t overloaded = powered && device[port].draw * 1000 > p->limit_mw;
    if (overloaded && !p->overloaded)
    {
        p->event[OVERLOAD] = 1;
        p->counter[1]++;
    }
    p->overloaded = overloaded;
}

bool iPOE_GetSDKVersion(char *name)
{
    strcpy(name, "IPOESDK stand-in 1.0.0");
    return true;
}

bool iPOE_Init(void *h, int slot, char *name)
{
    card_t *c = find(slot);
    if (!c)
        return false;
    c->open = 1;
    strcpy(name, "Simulated PoE card, 4 ports");
    return true;
}

bool iPOE_Close(void *h, int slot)
{
    CARD(false);
    c->open = 0;
    return true;
}

void iPOE_GetFirmwareVersion(void *h, int slot, char *name)
{
    CARD();
    strcpy(name, "stand-in firmware 1.0");
}

void iPOE_Reset(void *h, int slot)
{
    CARD();
    power_on(c);
}

bool iPOE_SetWDTConfig(void *h, int slot, uint16_t enable, uint32_t timeout)
{
    CARD(false);
    c->wdt_enabled = enable;
    c->wdt_timeout = timeout;
    c->wdt_start = now();
    return true;
}

bool iPOE_GetWDTConfig(void *h, int slot, uint16_t *enable, uint32_t *timeout)
{
    CARD(false);
    *enable = c->wdt_enabled;
    *timeout = c->wdt_timeout;
    return true;
}

bool iPOE_GetWDTStatus(void *h, int slot, uint8_t *timeoutstatus, int *overtempstatus)
{
    CARD(false);
    *timeoutstatus = c->wdt_enabled && now() - c->wdt_start >= c->wdt_timeout;
    *overtempstatus = hot(c);
    return true;
}

bool iPOE_ResetWDT(void *h, int slot)
{
    CARD(false);
    c->wdt_start = now();
    return true;
}

int iPOE_Set_PSE_config(void *h, int slot, float temp_alarm)
{
    CARD(-1);
    c->temp_alarm = temp_alarm;
    hot(c);
    return 0;
}

int iPOE_Set_SYS_SW_config(void *h, int slot, const uint8_t *sys_cfg, const uint8_t *sw_cfg)
{
    CARD(-1);
    memcpy(c->sys_cfg, sys_cfg, CFG_SIZE);
    memcpy(c->sw_cfg, sw_cfg, CFG_SIZE);
    return 0;
}

int iPOE_Get_SYS_SW_config(void *h, int slot, uint8_t *sys_cfg, uint8_t *sw_cfg)
{
    CARD(-1);
    memcpy(sys_cfg, c->sys_cfg, CFG_SIZE);
    memcpy(sw_cfg, c->sw_cfg, CFG_SIZE);
    return 0;
}

int iPOE_Get_PSE_status(void *h, int slot, uint8_t *mode, uint8_t *hw_type, float *temp, float *temp_alarm,
        uint8_t *chip_type, uint8_t *status1)
{
    CARD(-1);
    *mode = 1;
    *hw_type = 4;
    *chip_type = 1;
    *temp = BOARD_TEMP;
    *temp_alarm = c->temp_alarm;
    *status1 = hot(c);
    return 0;
}

bool iPOE_Clear_PSE_Event(void *h, int slot)
{
    CARD(false);
    c->over_temp = 0;
    return true;
}

int iPOE_Get_PSE_Event(void *h, int slot, uint8_t *ext_supply, uint8_t *over_temp, uint8_t *ovlo, uint8_t *uvlo,
        uint8_t *denied, uint8_t *fet_fail, uint8_t *thermal_shutdown)
{
    CARD(0);
    hot(c);
    *ext_supply = *ovlo = *uvlo = *denied = *fet_fail = *thermal_shutdown = 0;
    *over_temp = c->over_temp;
    return 1;
}

bool iPOE_Set_POE_Port(void *h, int slot, uint32_t port, uint8_t cmd, uint8_t port_mode)
{
    PORT;
    p->enabled = cmd != 0;
    p->mode = port_mode;
    if (p->enabled)
        p->event[DET_DONE] = p->event[CLASS_DONE] = 1;
    update(p, port);
    return true;
}

bool iPOE_Set_POE_Port_HiPower(void *h, int slot, uint32_t port, uint8_t hipw_mode, float cutoff, int current_limit)
{
    PORT;
    p->hipw_mode = hipw_mode;
    p->cutoff = cutoff;
    p->current_limit = current_limit;
    return true;
}

bool iPOE_Get_POE_Port_HiPower(void *h, int slot, uint32_t port, uint8_t *hipw_mode, float *cutoff,
        int *current_limit, int *hpstate)
{
    PORT;
    *hipw_mode = p->hipw_mode;
    *cutoff = p->cutoff;
    *current_limit = p->current_limit;
    *hpstate = p->powered && p->hipw_mode;
    return true;
}

bool iPOE_Set_POE_port_force_power(void *h, int slot, uint32_t port, uint8_t action)
{
    PORT;
    p->forced = action != 0;
    update(p, port);
    return true;
}

bool iPOE_Set_POE_port_power_limit(void *h, int slot, uint32_t port, int pre_defined, uint32_t limit_mw)
{
    PORT;
    p->pre_defined_limit = pre_defined;
    p->limit_mw = limit_mw;
    update(p, port);
    return true;
}

bool iPOE_Get_POE_port_power_limit(void *h, int slot, uint32_t port, int *pre_defined, uint32_t *limit_mw)
{
    PORT;
    *pre_defined = p->pre_defined_limit;
    *limit_mw = p->limit_mw;
    return true;
}

bool iPOE_Set_POE_port_priority(void *h, int slot, uint32_t port, uint8_t priority)
{
    PORT;
    p->priority = priority;
    return true;
}

bool iPOE_Get_POE_port_priority(void *h, int slot, uint32_t port, uint8_t *priority)
{
    PORT;
    *priority = p->priority;
    return true;
}

bool iPOE_Get_POE_port_Laststatus(void *h, int slot, uint32_t port, uint8_t *detect, uint8_t *poe_class,
        uint8_t *force_power_en)
{
    PORT;
    *detect = 1;
    *poe_class = device[port].poe_class;
    *force_power_en = p->forced;
    return true;
}

/* portstatus: 0 off, 1 powered, 2 powered by force, 3 powered and overloaded. */
bool iPOE_Get_POE_port_status(void *h, int slot, uint32_t port, uint8_t *mode, uint8_t *en_dis, uint8_t *powered,
        uint8_t *power_good, uint8_t *portstatus, uint8_t *counter)
{
    PORT;
    *mode = p->mode;
    *en_dis = p->enabled;
    *powered = *power_good = p->powered;
    *portstatus = p->overloaded ? 3 : p->forced ? 2 : p->powered;
    memcpy(counter, p->counter, COUNTERS);
    return true;
}

bool iPOE_Get_POE_port_power_measurements(void *h, int slot, uint32_t port, float *current, float *power,
        float *voltage)
{
    PORT;
    *power = port_power(p, port);
    *voltage = p->powered ? SUPPLY_VOLTAGE : 0;
    *current = p->powered ? *power / SUPPLY_VOLTAGE : 0;
    return true;
}

bool iPOE_Get_total_power(void *h, int slot, float *consumption, float *calculated, float *available,
        float *vmain, uint8_t *power_bank, uint8_t *bank_number)
{
    CARD(false);
    float used = 0, limits = 0;
    for (int i = 0; i < PORTS; i++)
        if (c->port[i].powered)
        {
            used += port_power(&c->port[i], i);
            limits += c->port[i].limit_mw / 1000.0f;
        }
    *consumption = used;
    *calculated = limits;
    *available = c->bank[0].limit - used;
    *vmain = SUPPLY_VOLTAGE;
    *power_bank = 0;
    *bank_number = BANKS;
    return true;
}

bool iPOE_Set_power_banks(void *h, int slot, uint8_t bank, float limit, float max_v, float min_v, uint8_t guard)
{
    CARD(false);
    if (bank >= BANKS)
        return false;
    c->bank[bank].limit = limit;
    c->bank[bank].max_v = max_v;
    c->bank[bank].min_v = min_v;
    c->bank[bank].guard = guard;
    return true;
}

bool iPOE_Get_power_banks(void *h, int slot, uint8_t bank, float *limit, float *max_v, float *min_v, uint8_t *guard)
{
    CARD(false);
    if (bank >= BANKS)
        return false;
    *limit = c->bank[bank].limit;
    *max_v = c->bank[bank].max_v;
    *min_v = c->bank[bank].min_v;
    *guard = c->bank[bank].guard;
    return true;
}

bool iPOE_Get_power_supply_voltage_current(void *h, int slot, float *max_v, float *min_v, float *max_current)
{
    CARD(false);
    *max_v = c->bank[0].max_v;
    *min_v = c->bank[0].min_v;
    *max_current = c->bank[0].limit / SUPPLY_VOLTAGE;
    return true;
}

bool iPOE_Clear_port_event_status(void *h, int slot, uint8_t pwr, uint8_t det, uint8_t flt, uint8_t ts)
{
    CARD(false);
    for (int i = 0; i < PORTS; i++)
    {
        uint8_t *e = c->port[i].event;
        if (pwr)
            e[PWR_STATUS] = e[PWR_GOOD] = 0;
        if (det)
            e[DET_DONE] = e[CLASS_DONE] = 0;
        if (flt)
            e[OVERLOAD] = e[UNDERLOAD] = e[STARTUP] = e[CUR_LIMIT] = 0;
    }
    return true;
}

bool iPOE_Get_port_event_status(void *h, int slot, uint32_t port, uint8_t *power_change, uint8_t *power_good_change,
        uint8_t *detect_done, uint8_t *class_done, uint8_t *overload, uint8_t *underload,
        uint8_t *startup_fail, uint8_t *current_limit_timeout)
{
    PORT;
    uint8_t *out[EVENTS] = { power_change, power_good_change, detect_done, class_done, overload, underload,
        startup_fail, current_limit_timeout };
    for (int i = 0; i < EVENTS; i++)
        *out[i] = p->event[i];
    return true;
}
